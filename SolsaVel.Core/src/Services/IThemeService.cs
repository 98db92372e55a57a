/*
 * Reports the dark-mode state and applies the theme on request.
 */
namespace SolsaVel.Core.Services
{
    public interface IThemeService
    {
        bool IsDarkMode { get; }

        void ApplyTheme();
    }
}
