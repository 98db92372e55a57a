/*
 * Flag positions for settings items. TopBottomFull combines TopFull and BottomFull, giving value
 * 5.
 */
namespace SolsaVel.Core.ViewModels.Settings.Items
{
    [Flags]
    public enum SettingsPosition
    {
        None = 0,
        TopFull = 1,
        BottomHalf = 2,
        BottomFull = 4,
        TopBottomFull = TopFull | BottomFull
    }
}
