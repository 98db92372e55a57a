/*
 * Exposes one read-only flag that tells whether dark mode is on.
 */
namespace SolsaVel.Core.Services
{
    public interface IDarkModeService
    {
        bool IsDarkMode { get; }
    }
}
