// Keeps the screen on while dimming is disabled (the window's keep-screen-on flag).
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class ScreenDimService : IScreenDimService
    {
        public bool KeepScreenOn { get; private set; }
        public void Disable() => KeepScreenOn = true;
        public void Enable() => KeepScreenOn = false;
    }
}
