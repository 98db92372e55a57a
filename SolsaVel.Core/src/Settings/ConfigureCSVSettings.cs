/*
 * Stores the CSV export options as twelve boolean preferences. Each has a readonly default and a
 * nullable backing field, handed by ref to SettingsExtensions under its property name.
 * ShowInternalData always reads false and ignores writes. ToDictionary collects ten of the flags
 * as boxed booleans keyed by analytics property names.
 */
using System.Diagnostics.CodeAnalysis;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.Settings;

public static class ConfigureCSVSettings
{
    /// <summary>
    /// Every default is true except IncludePathName and IncludeIgnorePoints, which start false.
    /// </summary>
    private static readonly bool _pathNumDefault = true;
    private static readonly bool _pathTypeDefault = true;
    private static readonly bool _pointLabelDefault = true;
    private static readonly bool _pointTypeDefault = true;
    private static readonly bool _layerNameDefault = true;
    private static readonly bool _layerNumDefault = true;
    private static readonly bool _includePathNameDefault = false;
    private static readonly bool _includePointNumDefault = true;
    private static readonly bool _columnHeadingDefault = true;
    private static readonly bool _areaDefault = true;
    private static readonly bool _includeIgnorePointsDefault = false;
    private static readonly bool _useLocalFormatDefault = true;

    /// <summary>
    /// These fields start null and are written only through the ref parameters of
    /// SettingsExtensions; null is a distinct state from a stored false.
    /// </summary>
    private static bool? _includePathNum;
    private static bool? _includePathType;
    private static bool? _includePointLabel;
    private static bool? _includePointType;
    private static bool? _includePathName;
    private static bool? _includeLayerName;
    private static bool? _includeLayerNum;
    private static bool? _includePointNum;
    private static bool? _includeColumnHeading;
    private static bool? _includeArea;
    private static bool? _includeIgnorePoints;
    private static bool? _useLocalFormat;

    public static bool ShowInternalData
    {
        // Always reads false, and the setter discards its value, so nothing is persisted: a caller
        // that sets true still reads false.
        get => false;
        set {}
    }
    public static bool IncludePathNum
    {
        // The default fields drop the Include prefix (_pathNumDefault serves IncludePathNum), so
        // match them by usage rather than by name. The stored key is the property name, taken from
        // nameof.
        get => SettingsExtensions.GetPreference(ref _includePathNum, nameof(IncludePathNum), _pathNumDefault);
        set => SettingsExtensions.SetPreference(ref _includePathNum, nameof(IncludePathNum), value);
    }
    public static bool IncludePathType
    {
        get => SettingsExtensions.GetPreference(ref _includePathType, nameof(IncludePathType), _pathTypeDefault);
        set => SettingsExtensions.SetPreference(ref _includePathType, nameof(IncludePathType), value);
    }
    public static bool IncludePointLabel
    {
        get => SettingsExtensions.GetPreference(ref _includePointLabel, nameof(IncludePointLabel), _pointLabelDefault);
        set => SettingsExtensions.SetPreference(ref _includePointLabel, nameof(IncludePointLabel), value);
    }
    public static bool IncludePointType
    {
        get => SettingsExtensions.GetPreference(ref _includePointType, nameof(IncludePointType), _pointTypeDefault);
        set => SettingsExtensions.SetPreference(ref _includePointType, nameof(IncludePointType), value);
    }
    public static bool IncludePathName
    {
        // One of the two options that start false, so it reads false until it is set.
        get => SettingsExtensions.GetPreference(ref _includePathName, nameof(IncludePathName), _includePathNameDefault);
        set => SettingsExtensions.SetPreference(ref _includePathName, nameof(IncludePathName), value);
    }
    public static bool IncludeLayerName
    {
        get => SettingsExtensions.GetPreference(ref _includeLayerName, nameof(IncludeLayerName), _layerNameDefault);
        set => SettingsExtensions.SetPreference(ref _includeLayerName, nameof(IncludeLayerName), value);
    }
    public static bool IncludeLayerNum
    {
        get => SettingsExtensions.GetPreference(ref _includeLayerNum, nameof(IncludeLayerNum), _layerNumDefault);
        set => SettingsExtensions.SetPreference(ref _includeLayerNum, nameof(IncludeLayerNum), value);
    }
    public static bool IncludePointNum
    {
        get => SettingsExtensions.GetPreference(ref _includePointNum, nameof(IncludePointNum), _includePointNumDefault);
        set => SettingsExtensions.SetPreference(ref _includePointNum, nameof(IncludePointNum), value);
    }
    public static bool IncludeColumnHeading
    {
        get => SettingsExtensions.GetPreference(ref _includeColumnHeading, nameof(IncludeColumnHeading), _columnHeadingDefault);
        set => SettingsExtensions.SetPreference(ref _includeColumnHeading, nameof(IncludeColumnHeading), value);
    }
    public static bool IncludeArea
    {
        get => SettingsExtensions.GetPreference(ref _includeArea, nameof(IncludeArea), _areaDefault);
        set => SettingsExtensions.SetPreference(ref _includeArea, nameof(IncludeArea), value);
    }
    public static bool IncludeIgnorePoints
    {
        get => SettingsExtensions.GetPreference(ref _includeIgnorePoints, nameof(IncludeIgnorePoints), _includeIgnorePointsDefault);
        set => SettingsExtensions.SetPreference(ref _includeIgnorePoints, nameof(IncludeIgnorePoints), value);
    }
    public static bool UseLocalFormat
    {
        // Stored under "UseLocalFormat" with a default of true; its analytics entry uses a
        // different key name, as shown in ToDictionary.
        get => SettingsExtensions.GetPreference(ref _useLocalFormat, nameof(UseLocalFormat), _useLocalFormatDefault);
        set => SettingsExtensions.SetPreference(ref _useLocalFormat, nameof(UseLocalFormat), value);
    }

    public static Dictionary<string, object> ToDictionary()
    {
        // Values are the getters' booleans boxed as object, so flags that were never set report
        // their defaults. IncludePathName and IncludePointNum have no entry, and UseLocalFormat
        // appears under ConfigUseLocalNumberProperty, so finding these settings in analytics needs
        // the key names, not the property names.
        return new Dictionary<string, object>
        {
            [AnalyticsConstants.Properties.ConfigPathNumberProperty] = IncludePathNum,
            [AnalyticsConstants.Properties.ConfigPathTypeProperty] = IncludePathType,
            [AnalyticsConstants.Properties.ConfigPointLabelProperty] = IncludePointLabel,
            [AnalyticsConstants.Properties.ConfigPointTypeProperty] = IncludePointType,
            [AnalyticsConstants.Properties.ConfigLayerNameProperty] = IncludeLayerName,
            [AnalyticsConstants.Properties.ConfigLayerNumberProperty] = IncludeLayerNum,
            [AnalyticsConstants.Properties.ConfigColumnHeadingProperty] = IncludeColumnHeading,
            [AnalyticsConstants.Properties.ConfigAreaProperty] = IncludeArea,
            [AnalyticsConstants.Properties.ConfigIgnorePointsProperty] = IncludeIgnorePoints,
            [AnalyticsConstants.Properties.ConfigUseLocalNumberProperty] = UseLocalFormat
        };
    }
}
