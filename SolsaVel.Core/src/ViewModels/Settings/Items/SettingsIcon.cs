/*
 * Icons for settings items, with None as the default value; the theme options have Default, Dark
 * and Light forms.
 */
namespace SolsaVel.Core.ViewModels.Settings.Items;

public enum SettingsIcon
{
    None,
    Save,
    Load,
    Export,
    EmailAttachment,
    Log,
    AppInfo,
    TellAFriend,
    ProfileLoggedIn,
    ProfileLoggedOut,
    SelectBravodex,
    RegisterBravodex,
    MeasuringUnits,
    MeasuringOptions,
    AppSettings,
    Developer,
    ThemeOptionsDefault,
    ThemeOptionsDark,
    ThemeOptionsLight,
    Sort,
    Filter,
}
