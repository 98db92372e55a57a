/*
 * Fluent helpers that attach delegates to settings items and return the same instance, so the
 * calls can be chained after construction.
 */
using System;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Core.Extensions;

public static class SettingsItemExtensions
{
    public static BaseSettingsItem WithEnabledFunction(this BaseSettingsItem item, Func<bool> function)
    {
        item.EnabledFunc = function;
        return item;
    }
    public static SettingsItemCommand WithEnabledFunction(this SettingsItemCommand item, Func<bool> function)
    {
        item.EnabledFunc = function;
        return item;
    }
    /// <summary>
    /// Returns the item typed as SettingsItemCommand, so later chained calls see only that type's
    /// helpers. The icon delegate is still stored on the icon-command instance.
    /// </summary>
    public static SettingsItemCommand WithIconFunction(this SettingsItemIconCommand item, Func<SettingsIcon> function)
    {
        item.IconFunc = function;
        return item;
    }
    public static SettingsItemCommand WithTitleFunction(this SettingsItemCommand item, Func<string> function)
    {
        item.TitleFunc = function;
        return item;
    }
    public static SettingsItemCommand WithSubtitleFunction(this SettingsItemCommand item, Func<string> function)
    {
        item.SubtitleFunc = function;
        return item;
    }
}
