/*
 * Disconnects on backgrounding, with Enable, Disable and a settable IsActive flag.
 */
namespace SolsaVel.Core.Services.Interfaces
{
    public interface IBackgroundDisconnectService
    {
        bool IsActive { get; set; }

        void DisconnectOnBackground();

        void Enable();

        void Disable();
    }
}
