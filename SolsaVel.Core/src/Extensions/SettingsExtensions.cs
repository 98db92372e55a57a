/*
 * Caches preference values in nullable fields, reading and writing through a preferences service
 * resolved once from the MvvmCross container on first use.
 */
using System;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Extensions;

public static class SettingsExtensions
{
    private static IPreferencesService _preferencesService;
    private static IPreferencesService Preferences
    {
        get => _preferencesService ??= MvvmCross.Mvx.IoCProvider.Resolve<IPreferencesService>();
    }

    /// <summary>
    /// Reads storage only while the field is null; later calls return the cached value.
    /// </summary>
    public static T GetPreference<T>(this ref T? toBeGotten, string key, T def) where T : struct
    {
        toBeGotten ??= Preferences.Get(key, def);
        return toBeGotten.Value;
    }

    /// <summary>
    /// Writes only when the value changes, including from null, and reports whether it wrote.
    /// </summary>
    public static bool SetPreference<T>(this ref T? toBeSet, string key, T value) where T : struct
    {
        bool preferenceSet = !toBeSet.Equals(value);
        if (preferenceSet)
        {
            toBeSet = value;
            Preferences.Set(key, value);
        }
        return preferenceSet;
    }
}
