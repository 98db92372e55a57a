/*
 * Holds six CAD export options. Each is an enum preference with a readonly default and a nullable
 * backing field, passed by ref to SettingsExtensions under a key taken from the property name.
 * ToDictionary reads all six through their getters and reports them for analytics as enum-name
 * strings under analytics property keys.
 */
using System.Diagnostics.CodeAnalysis;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.Settings;

public static class ConfigureCADSettings
{
    /// <summary>
    /// The defaults are DWG, the 2D view, ignore points on, label points on, outline walls and room
    /// colours off.
    /// </summary>
    private static readonly CadFileType _cadFileTypeDefault = CadFileType.DWG;
    private static CadFileType? _cadFileType;

    private static readonly CadViewType _cadViewTypeDefault = CadViewType._2D;
    private static CadViewType? _cadViewType;

    private static readonly CadIgnorePoints _cadIgnorePointsDefault = CadIgnorePoints.On;
    private static CadIgnorePoints? _cadIgnorePoints;

    private static readonly CadLabelPoints _cadLabelPointsDefault = CadLabelPoints.On;
    private static CadLabelPoints? _cadLabelPoints;
    
    private static readonly CadFloorplanWallFormat _cadFloorplanWallFormatDefault = CadFloorplanWallFormat.Outline;
    private static CadFloorplanWallFormat? _cadFloorplanWallFormat;
    
    private static readonly CadRoomColors _cadRoomColorsDefault = CadRoomColors.Off;
    private static CadRoomColors? _cadRoomColors;

    public static CadFileType CadFileType
    {
        // The key comes from nameof, so renaming a property changes which stored preference it
        // reads. The default handed to the helper here is DWG.
        get => SettingsExtensions.GetPreference(ref _cadFileType, nameof(CadFileType), _cadFileTypeDefault);
        set => SettingsExtensions.SetPreference(ref _cadFileType, nameof(CadFileType), value);
    }

    public static CadViewType CadViewType
    {
        get => SettingsExtensions.GetPreference(ref _cadViewType, nameof(CadViewType), _cadViewTypeDefault);
        set => SettingsExtensions.SetPreference(ref _cadViewType, nameof(CadViewType), value);
    }
    public static CadIgnorePoints CadIgnorePoints
    {
        get => SettingsExtensions.GetPreference(ref _cadIgnorePoints, nameof(CadIgnorePoints), _cadIgnorePointsDefault);
        set => SettingsExtensions.SetPreference(ref _cadIgnorePoints, nameof(CadIgnorePoints), value);
    }
    
    public static CadLabelPoints CadLabelPoints
    {
        get => SettingsExtensions.GetPreference(ref _cadLabelPoints, nameof(CadLabelPoints), _cadLabelPointsDefault);
        set => SettingsExtensions.SetPreference(ref _cadLabelPoints, nameof(CadLabelPoints), value);
    }
    
    public static CadFloorplanWallFormat  CadFloorplanWallFormat
    {
        get => SettingsExtensions.GetPreference(ref _cadFloorplanWallFormat, nameof(CadFloorplanWallFormat), _cadFloorplanWallFormatDefault);
        set => SettingsExtensions.SetPreference(ref _cadFloorplanWallFormat, nameof(CadFloorplanWallFormat), value);
    }
    
    public static CadRoomColors  CadRoomColors
    {
        get => SettingsExtensions.GetPreference(ref _cadRoomColors, nameof(CadRoomColors), _cadRoomColorsDefault);
        set => SettingsExtensions.SetPreference(ref _cadRoomColors, nameof(CadRoomColors), value);
    }

    public static Dictionary<string, object> ToDictionary()
    {
        // Values are read through the getters, so options that were never set report their
        // defaults. ToString yields member names, so CadViewType._2D is reported as "_2D". Every
        // value is a string, unlike the boolean values in the CSV settings map.
        return new Dictionary<string, object>
        {
            [AnalyticsConstants.Properties.ConfigCadFileType] = CadFileType.ToString(),
            [AnalyticsConstants.Properties.ConfigCadViewType] = CadViewType.ToString(),
            [AnalyticsConstants.Properties.ConfigCadIgnorePoints] = CadIgnorePoints.ToString(),
            [AnalyticsConstants.Properties.ConfigCadLabelPoints] = CadLabelPoints.ToString(),
            [AnalyticsConstants.Properties.CadFloorplanWallFormat] = CadFloorplanWallFormat.ToString(),
            [AnalyticsConstants.Properties.CadRoomColors] = CadRoomColors.ToString()
        };
    }
}
