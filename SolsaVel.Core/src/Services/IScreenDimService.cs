/*
 * Disables and re-enables screen dimming through two parameterless calls.
 */
namespace SolsaVel.Core.Services
{
    public interface IScreenDimService
    {
        void Disable();

        void Enable();
    }
}
