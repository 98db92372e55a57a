/*
 * Keeps image-export options as preferences. Three booleans are stored directly, while four
 * view-type slots, a format and a size are stored as ints through casts. GetRelevantViewType picks
 * the slot that matches what is being exported, and SetViewType routes a chosen type back into the
 * slot whose group contains it. The group arrays are built lazily into fields declared at the end
 * of the class. ToDictionary reports the relevant view type together with the other options for
 * analytics.
 */
using System.Diagnostics.CodeAnalysis;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.Settings;

public static class ConfigureImageSettings
{
    private static readonly bool _showLogoDefault = true;
    private static readonly ImageViewType _viewTypeDefault = ImageViewType.Plan;
    private static readonly ImageViewType _viewTypeDistanceDefault = ImageViewType.DistanceGradient;
    private static readonly ImageViewType _viewTypeAngleDefault = ImageViewType.AngleSurfaces;
    private static readonly ImageViewType _viewTypeCircleArcDefault = ImageViewType.Arc;
    private static readonly ImageFormat _formatDefault = ImageFormat.PNG;
    private static readonly ImageSize _sizeDefault = ImageSize._1080x1080;

    private static readonly bool _keepScaleDefault = true;
    private static readonly bool _showLabelsDefault = true;
    private static readonly bool _showBackgroundImageDefault = false;

    private static bool? _showLogo;
    private static bool? _keepScale;
    private static bool? _showLabels;
    /// <summary>
    /// Enum settings are held as int?, so each stored value is the member's number, not its name.
    /// Renumbering members of ImageViewType, ImageFormat or ImageSize changes what existing stored
    /// values decode to.
    /// </summary>
    private static int? _viewType;
    private static int? _viewTypeDistance;
    private static int? _viewTypeAngle;
    private static int? _viewTypeCircleArc;
    private static int? _format;
    private static int? _size;
    private static bool? _showBackgroundImage;

    public static bool ShowLogo
    {
        get => SettingsExtensions.GetPreference(ref _showLogo, nameof(ShowLogo), _showLogoDefault);
        set => SettingsExtensions.SetPreference(ref _showLogo, nameof(ShowLogo), value);
    }

    public static bool KeepScale
    {
        get => SettingsExtensions.GetPreference(ref _keepScale, nameof(KeepScale), _keepScaleDefault);
        set => SettingsExtensions.SetPreference(ref _keepScale, nameof(KeepScale), value);
    }
    
    public static bool  ShowLabels {
        get => SettingsExtensions.GetPreference(ref _showLabels, nameof(ShowLabels), _showLabelsDefault);
        set => SettingsExtensions.SetPreference(ref _showLabels, nameof(ShowLabels), value);
    }

    public static ImageViewType ViewType
    {
        // Casts the default to int for storage and casts the result back. The enum cast is
        // unchecked, so a stored number with no matching member comes back as an unnamed
        // ImageViewType value.
        get => (ImageViewType) SettingsExtensions.GetPreference(ref _viewType, nameof(ViewType), (int) _viewTypeDefault);
        set => SettingsExtensions.SetPreference(ref _viewType, nameof(ViewType), (int) value);
    }
    
    public static ImageViewType ViewTypeDistance
    {
        get => (ImageViewType) SettingsExtensions.GetPreference(ref _viewTypeDistance, nameof(ViewTypeDistance), (int) _viewTypeDistanceDefault);
        set => SettingsExtensions.SetPreference(ref _viewTypeDistance, nameof(ViewTypeDistance), (int) value);
    }
    public static ImageViewType ViewTypeAngle
    {
        get => (ImageViewType) SettingsExtensions.GetPreference(ref _viewTypeAngle, nameof(ViewTypeAngle), (int) _viewTypeAngleDefault);
        set => SettingsExtensions.SetPreference(ref _viewTypeAngle, nameof(ViewTypeAngle), (int) value);
    }
    
    public static ImageViewType ViewTypeCircleArc
    {
        get => (ImageViewType) SettingsExtensions.GetPreference(ref _viewTypeCircleArc, nameof(ViewTypeCircleArc), (int) _viewTypeCircleArcDefault);
        set => SettingsExtensions.SetPreference(ref _viewTypeCircleArc, nameof(ViewTypeCircleArc), (int) value);
    }
    
    public static ImageFormat Format
    {
        get => (ImageFormat) SettingsExtensions.GetPreference(ref _format, nameof(Format), (int)_formatDefault);
        set => SettingsExtensions.SetPreference(ref _format, nameof(Format), (int)value);
    }
    
    public static ImageSize Size
    {
        get => (ImageSize) SettingsExtensions.GetPreference(ref _size, nameof(Size), (int)_sizeDefault);
        set => SettingsExtensions.SetPreference(ref _size, nameof(Size), (int) value);
    }
    
    public static bool ShowBackgroundImage
    {
        get => SettingsExtensions.GetPreference(ref _showBackgroundImage, nameof(ShowBackgroundImage), _showBackgroundImageDefault);
        set => SettingsExtensions.SetPreference(ref _showBackgroundImage, nameof(ShowBackgroundImage), value);
    }

    //Just stopped loose point to point parameters from using 2D
    public static ImageViewType GetRelevantViewType(List<ExportParameters>? parameters = null)
    {
        // Starts from the general ViewType, and each check that holds overwrites it in turn. If
        // several hold, IsAllP2P beats IsAllAngles, which beats IsAllCircleArc. With null
        // parameters or no match, ViewType is returned. The "is true" test treats a null from ?.
        // as false. For example, a list where only IsAllAngles holds returns ViewTypeAngle, which
        // is AngleSurfaces unless it has been changed.
        ImageViewType viewType = ViewType;
        if (parameters?.IsAllCircleArc() is true) viewType = ViewTypeCircleArc;
        if (parameters?.IsAllAngles() is true) viewType = ViewTypeAngle;
        if (parameters?.IsAllP2P() is true) viewType = ViewTypeDistance;
        return viewType;
    }
    
    public static ImageViewType GetRelevantViewType(MeasurementResult? measurementResult)
    {
        ImageViewType viewType = ViewType;
        // Applies the same precedence to a single result; a null result returns ViewType.
        if (measurementResult?.IsCircleArc() is true) viewType = ViewTypeCircleArc;
        if (measurementResult?.IsAngle() is true) viewType = ViewTypeAngle;
        if (measurementResult?.IsP2P() is true) viewType = ViewTypeDistance;
        return viewType;
    }

    public static void SetViewType(ImageViewType type)
    {
        // Routes by group membership: DistancePlan lands in ViewTypeDistance, while Plan, BestFit
        // or any type in none of the three groups goes to ViewType. Contains on an Enum array
        // compares boxed values by type and value, so ImageViewType members match.
        if (AngleViewTypes.Contains(type)) ViewTypeAngle = type;
        else if (CircleArcViewTypes.Contains(type)) ViewTypeCircleArc = type;
        else if (DistanceViewTypes.Contains(type)) ViewTypeDistance = type;
        else ViewType = type;
    }
    /// <summary>
    /// Each array is created on first access and reused from its backing field after that; those
    /// fields are declared at the end of the class and start null.
    /// </summary>
    public static Enum[] AngleViewTypes => _angleViewTypes ??= [ImageViewType.AngleSurfaces, ImageViewType.AngleLines];
    public static Enum[] CircleArcViewTypes => _circleArcViewTypes ??= [ImageViewType.Circle, ImageViewType.Arc];
    public static Enum[] DistanceViewTypes => _p2pViewTypes ??= [ImageViewType.DistanceGradient, ImageViewType.DistancePlan, ImageViewType.DistanceSide];
    /// <summary>
    /// SetViewType never consults this array; its members reach ViewType only by falling through
    /// the three group checks.
    /// </summary>
    public static Enum[] DefaultViewTypes => _defaultViewTypes ??=
    [
        ImageViewType.Plan, ImageViewType.BestFit, ImageViewType._3D, ImageViewType.Contour, ImageViewType.Surface
    ];
    
    public static Dictionary<string, object> ToDictionary(List<ExportParameters>? parameters = null)
    {
        // ConfigViewType carries the slot chosen for these parameters, not the raw ViewType, and
        // the per-kind slots are not reported separately. ShowLabels is reported under
        // ConfigShowEdgeDimensionsProperty. Enums go out as member names and booleans as boxed
        // values.
        return new Dictionary<string, object>
        {
            [AnalyticsConstants.Properties.ConfigKeepScale] = KeepScale,
            [AnalyticsConstants.Properties.ConfigViewType] = GetRelevantViewType(parameters).ToString(),
            [AnalyticsConstants.Properties.ConfigFormat] = Format.ToString(),
            [AnalyticsConstants.Properties.ConfigSize] = Size.ToString(),
            [AnalyticsConstants.Properties.ConfigShowLogo] = ShowLogo,
            [AnalyticsConstants.Properties.ConfigShowEdgeDimensionsProperty] = ShowLabels,
            [AnalyticsConstants.Properties.ConfigShowBackgroundProperty] = ShowBackgroundImage
        };
    }
    private static Enum[]? _angleViewTypes;
    private static Enum[]? _circleArcViewTypes;
    
    private static Enum[]? _p2pViewTypes;
    private static Enum[]? _defaultViewTypes;
}
