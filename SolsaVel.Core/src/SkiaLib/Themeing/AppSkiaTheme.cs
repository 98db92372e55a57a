namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// The in-app theme: light or dark as the app is, sized by the screen density.
    /// </summary>
    public class AppSkiaTheme : SkiaTheme
    {
    }
}
