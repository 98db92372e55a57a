/*
 * Stores measurement-mode, target-mode and device settings as static properties, backed by a
 * preferences store that is resolved from the MvvmCross container on first use. Each property has
 * a nullable static cache field, and a null field means the value has not been loaded yet. Most
 * properties pass their cache field by reference to SettingsExtensions, using the property's own
 * name as the key plus a default. The enum-string properties follow the same pattern in full: they
 * read the stored string once, parse it, cache it, and write back only when a new value differs.
 * Private helpers turn int settings into labels for AppendSettings. Reset must clear both the
 * caches and the stored keys before defaults can return.
 */
using System;
using System.Linq;
using System.Text;
using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using BravaFen;
using MvvmCross;
using static SolsaVel.Core.Extensions.SettingsExtensions;

namespace SolsaVel.Core.Settings
{
    public static class MeasurementModeOptionSettings
    {
        /// <summary>
        /// Thin wrappers so each property can call GetPreference and SetPreference with its cache
        /// field by reference. The struct constraint lets that cache be a nullable T, where null
        /// marks a value that has not been loaded.
        /// </summary>
        private static T GetPreference<T>(ref T? v, string key, T def) where T : struct => SettingsExtensions.GetPreference(ref v, key, def);
        private static bool SetPreference<T>(ref T? v, string key, T value) where T : struct => SettingsExtensions.SetPreference(ref v, key, value);
        // Distance (Project to) options
        public const int DistanceProjectionPlan = 0;
        /// <summary>
        /// The matching MMO_ properties persist these int values, and the analytics switches test
        /// them, so renumbering a constant would change the meaning of values already stored.
        /// Distance projection defaults to Gradient (1).
        /// </summary>
        public const int DistanceProjectionGradient = 1;

        // Dimension label size options
        public const int DimensionLabelXSmall = 0;
        /// <summary>
        /// Label sizes run from 0 (extra small) to 3 (large). MMO_Dimension_Label_Size defaults to
        /// Medium (2).
        /// </summary>
        public const int DimensionLabelSmall = 1;
        public const int DimensionLabelMedium = 2;
        public const int DimensionLabelLarge = 3;

        // Circle display options
        public const int CircleDisplayRadius = 0;
        /// <summary>
        /// Values 0 to 3 are stored by MMO_Circle_Display, which defaults to Circumference (2).
        /// </summary>
        public const int CircleDisplayDiameter = 1;
        public const int CircleDisplayCircumference = 2;
        public const int CircleDisplayArea = 3;

        // Arc display options
        public const int ArcDisplayArcLength = 0;
        /// <summary>
        /// Values 0 to 4 are stored by MMO_Arc_Display, which defaults to ArcLength (0).
        /// </summary>
        public const int ArcDisplayArcAngle = 1;
        public const int ArcDisplaySegmentArea = 2;
        public const int ArcDisplayChordLength = 3;
        public const int ArcDisplayRadius = 4;

        // Flight point elevation options
        public const int FlightPointsElevation_ACTUAL = 0;
        /// <summary>
        /// Values are stored by MMO_Trace_Flight_Point_Elevation, which defaults to ACTUAL (0).
        /// </summary>
        public const int FlightPointsElevation_INTERPOLATED = 1;

        /// <summary>
        /// Builds a new array on every access from the three strength getters, which return the
        /// fixed 3, 6 and 10. MMO_Global_Square_Strength is an index into this array, so its
        /// default of 1 selects 6.
        /// </summary>
        public static int[] SquareUpStrengths => new[]
            {
                MMO_Auto_Square_Strength_Low,
                MMO_Auto_Square_Strength_Medium,
                MMO_Auto_Square_Strength_High
            };

        // Set squaring style/options
        private static readonly int _squareUpStrengthLowDefault = 3;
        /// <summary>
        /// These three values are what the strength getters return, not just fallbacks for a
        /// missing stored value.
        /// </summary>
        private static readonly int _squareUpStrengthMediumDefault = 6;
        private static readonly int _squareUpStrengthHighDefault = 10;

        // Check if this is the user's first time measuring with the moasure
        private static readonly bool _hasMeasuredBeforeDefault = true;

        // If user has purchased a moasure stick dongle
        private static readonly bool _useMoasureStickDefault = false;

        // When using the chrome + moasure device, whether or not to use the moasure coach
        // tooltip during measurement
        private static readonly bool _showMoasureCoachDuringMeasurementDefault = false;

        // Shot Timer Threshold
        private static readonly TimerBarDuration _timerBarDurationDefault = TimerBarDuration.Default;

        // Measurement Mode Options with defaults
        private static readonly int _distanceProjectionModeDefault = DistanceProjectionGradient;
        private static readonly bool _autoCompleteDefault = false;
        private static readonly bool _autoIgnoreDefault = false;
        private static readonly bool _showErrorDefault = true;
        /// <summary>
        /// This is an index into the TraceFlightPointOptions_Resolution tables, not a distance. For
        /// example, 1 selects 0.1 m in the metric table.
        /// </summary>
        private static readonly int _traceFlightPointResolutionDefault = 1;
        private static readonly int _traceFlightPointElevationDefault = FlightPointsElevation_ACTUAL;
        private static readonly bool _traceSmoothCurveDefault = true;
        private static readonly int _circleDisplayDefault = CircleDisplayCircumference;
        private static readonly int _arcDisplayDefault = ArcDisplayArcLength;
        private static readonly int _dimensionLabelSizeDefault = DimensionLabelMedium;
        private static readonly LineLabels _lineLabelFormatDefault = LineLabels.Dimension;
        private static readonly bool _circlearcShowConfidenceDefault = false;
        private static readonly bool _digitalNotchEnabledDefault = false;

        // Setup / Show Measurement screen warnings
        private static readonly bool _showWarningsDefault = true;

        private static readonly bool _muteAudioDefault = false;

        // Device sleep timer default
        public const int DeviceSleepTimerThirtySeconds = 0;
        public const int DeviceSleepTimerOneMinute = 1;
        public const int DeviceSleepTimerTwoMinutes = 2;
        public const int DeviceSleepTimerFiveMinutes = 3;
        /// <summary>
        /// This is an index into the DeviceSleepTimer constants. GetDeviceSleepTimerInMS turns 1
        /// into 60 000 ms.
        /// </summary>
        private static readonly int _deviceSleepTimerDefault = DeviceSleepTimerOneMinute;

        // Path defaults
        private static readonly BravodexPath.BravodexPathType _defaultStartPathType = BravodexPath.BravodexPathType.Dot2Dot;

        // Elevation calculation for traced paths
        private static readonly TracePathElevationEnum _tracePathElevationDefault = MeasurementModeOptionSettings.TracePathElevationEnum.LinearHeight;

        private static IPreferencesService _preferencesService;
        /// <summary>
        /// Resolved from the MvvmCross IoC container on first access and then kept.
        /// IPreferencesService must therefore be registered before any setting is read, written or
        /// reset.
        /// </summary>
        private static IPreferencesService Preferences => _preferencesService ?? (_preferencesService = Mvx.IoCProvider.Resolve<IPreferencesService>());

        private static ICalnoFen _deviceController;
        /// <summary>
        /// Resolved lazily in the same way. Only GetTimerBarDuration uses the device controller and
        /// the deep link service.
        /// </summary>
        private static ICalnoFen DeviceController => _deviceController ?? (_deviceController = Mvx.IoCProvider.Resolve<ICalnoFen>());
        private static IDeepLinkService _deepLinkService;
        private static IDeepLinkService DeepLinkService => _deepLinkService ?? (_deepLinkService = Mvx.IoCProvider.Resolve<IDeepLinkService>());

        private static TimerBarDuration? _timerBarDuration = null;
        /// <summary>
        /// This is the stored preference only. GetTimerBarDuration decides whether it applies for a
        /// given mode and module.
        /// </summary>
        public static TimerBarDuration TimerBarDuration
        {
            get => GetPreference(ref _timerBarDuration, nameof(TimerBarDuration), _timerBarDurationDefault);
            set => SetPreference(ref _timerBarDuration, nameof(TimerBarDuration), value);
        }

        // Bluetooth Target Mode
        private static bool? _targetModeAutoRotateEnabled = null;
        /// <summary>
        /// The target-mode display flags all default to true, set through literals rather than
        /// named default fields.
        /// </summary>
        public static bool TargetModeAutoRotateEnabled
        {
            get => GetPreference(ref _targetModeAutoRotateEnabled, nameof(TargetModeAutoRotateEnabled), true);
            set => SetPreference(ref _targetModeAutoRotateEnabled, nameof(TargetModeAutoRotateEnabled), value);
        }

        private static bool? _targetModeWalkedDotsEnabled = null;
        public static bool TargetModeWalkedDotsEnabled
        {
            get => GetPreference(ref _targetModeWalkedDotsEnabled, nameof(TargetModeWalkedDotsEnabled), true);
            set => SetPreference(ref _targetModeWalkedDotsEnabled, nameof(TargetModeWalkedDotsEnabled), value);
        }

        private static bool? _targetModeAxisDisplayEnabled = null;
        public static bool TargetModeAxisDisplayEnabled
        {
            get => GetPreference(ref _targetModeAxisDisplayEnabled, nameof(TargetModeAxisDisplayEnabled), true);
            set => SetPreference(ref _targetModeAxisDisplayEnabled, nameof(TargetModeAxisDisplayEnabled), value);
        }

        private static bool? _targetModeArrowEnabled = null;
        public static bool TargetModeArrowEnabled
        {
            get => GetPreference(ref _targetModeArrowEnabled, nameof(TargetModeArrowEnabled), true);
            set => SetPreference(ref _targetModeArrowEnabled, nameof(TargetModeArrowEnabled), value);
        }

        // Does this user have the Moasure Stick?
        private static bool? _useMoasureStick = null;
        /// <summary>
        /// The storage key is nameof the property. Renaming UseBravodexStick would move the setting
        /// to a new key and lose the stored value, while the cache field's name has no effect on
        /// storage.
        /// </summary>
        public static bool UseBravodexStick
        {
            get => GetPreference(ref _useMoasureStick, nameof(UseBravodexStick), _useMoasureStickDefault);
            set => SetPreference(ref _useMoasureStick, nameof(UseBravodexStick), value);
        }

        private static bool? _showMoasureCoachDuringMeasurement = null;
        public static bool ShowBravodexCoachDuringMeasurement
        {
            get => GetPreference(ref _showMoasureCoachDuringMeasurement, nameof(ShowBravodexCoachDuringMeasurement), _showMoasureCoachDuringMeasurementDefault);
            set => SetPreference(ref _showMoasureCoachDuringMeasurement, nameof(ShowBravodexCoachDuringMeasurement), value);
        }

        // Has this user moasured more than once?
        private static bool? _hasMeasuredBefore = null;
        /// <summary>
        /// The default is true, so a user with nothing stored is treated as having measured before.
        /// </summary>
        public static bool HasMeasuredBefore
        {
            get => GetPreference(ref _hasMeasuredBefore, nameof(HasMeasuredBefore), _hasMeasuredBeforeDefault);
            set => SetPreference(ref _hasMeasuredBefore, nameof(HasMeasuredBefore), value);
        }

        /// <summary>
        /// Values are stored by member name, not by number. MMO_Global_Line_Label subtracts 1 from
        /// the underlying value, so member order matters: Cancel maps to -1, None to 0, Dimension
        /// to 1 and SideNumber to 2.
        /// </summary>
        public enum LineLabels
        {
            Cancel,
            None,
            Dimension,
            SideNumber
        }

        private static LineLabels? _mmo_line_label_format = null;
        /// <summary>
        /// Stored as the enum's name string rather than through GetPreference.
        /// </summary>
        public static LineLabels MMO_Line_Label_Format
        {
            get
            {
                if (_mmo_line_label_format == null)
                {
                    // A missing key yields the default's name "Dimension", which parses.
                    // Enum.TryParse here is case-sensitive and also accepts numeric text, so "2"
                    // loads Dimension and "9" loads an undefined value. Only unparsable text falls
                    // back to the default.
                    var pref = Preferences.Get(nameof(MMO_Line_Label_Format), _lineLabelFormatDefault.ToString());
                    if (Enum.TryParse(pref, out LineLabels label))
                        _mmo_line_label_format = label;
                    else
                        _mmo_line_label_format = _lineLabelFormatDefault;
                }

                // The branch above always assigns the cache, so this cast from the nullable cannot
                // fail.
                return (LineLabels)_mmo_line_label_format;
            }
            set
            {
                // The comparison is against the cache, which is null before the first read, so the
                // first set always writes. Setting the value already held skips the store.
                if (_mmo_line_label_format != value)
                {
                    _mmo_line_label_format = value;
                    Preferences.Set(nameof(MMO_Line_Label_Format), value.ToString());
                }
            }
        }

        /// <summary>
        /// MMO_Line_Label_Format on the int scale the renderers compare with: 0 none, 1 dimensions, 2 side numbers.
        /// </summary>
        public static int MMO_Global_Line_Label => (int)MMO_Line_Label_Format - 1;

        // Auto Complete or Manually complete
        private static bool? _mmo_auto_complete_enabled = null;
        /// <summary>
        /// IsAutoCompleteEnabled reads this flag and applies it only for the four drawing modes
        /// listed there.
        /// </summary>
        public static bool MMO_Auto_Complete_Enabled
        {
            get => GetPreference(ref _mmo_auto_complete_enabled, nameof(MMO_Auto_Complete_Enabled), _autoCompleteDefault);
            set => SetPreference(ref _mmo_auto_complete_enabled, nameof(MMO_Auto_Complete_Enabled), value);
        }

        // Record corners automatically or control through the UI
        private static bool? _mmo_auto_ignore_enabled = null;
        public static bool MMO_Auto_Ignore_Enabled
        {
            get => GetPreference(ref _mmo_auto_ignore_enabled, nameof(MMO_Auto_Ignore_Enabled), _autoIgnoreDefault);
            set => SetPreference(ref _mmo_auto_ignore_enabled, nameof(MMO_Auto_Ignore_Enabled), value);
        }

        // Set squaring style/options
        private static int? _mmo_auto_square_strength_low = null;
        /// <summary>
        /// Reads return the fixed _squareUpStrengthLowDefault (3) rather than a stored value. The
        /// setter still writes to this key, and Reset removes it.
        /// </summary>
        public static int MMO_Auto_Square_Strength_Low
        {
            get => _squareUpStrengthLowDefault;
            set => SetPreference(ref _mmo_auto_square_strength_low, nameof(MMO_Auto_Square_Strength_Low), value);
        }

        private static int? _mmo_auto_square_strength_medium = null;
        /// <summary>
        /// As with the low strength, reads return the fixed 6.
        /// </summary>
        public static int MMO_Auto_Square_Strength_Medium
        {
            get => _squareUpStrengthMediumDefault;
            set => SetPreference(ref _mmo_auto_square_strength_medium, nameof(MMO_Auto_Square_Strength_Medium), value);
        }

        private static int? _mmo_auto_square_strength_high = null;
        /// <summary>
        /// As with the low strength, reads return the fixed 10.
        /// </summary>
        public static int MMO_Auto_Square_Strength_High
        {
            get => _squareUpStrengthHighDefault;
            set => SetPreference(ref _mmo_auto_square_strength_high, nameof(MMO_Auto_Square_Strength_High), value);
        }

        private static bool? _mmo_auto_square_enabled = null;
        /// <summary>
        /// The default is the literal false.
        /// </summary>
        public static bool MMO_Auto_Square_Enabled
        {
            get => GetPreference(ref _mmo_auto_square_enabled, nameof(MMO_Auto_Square_Enabled), false);
            set => SetPreference(ref _mmo_auto_square_enabled, nameof(MMO_Auto_Square_Enabled), value);
        }

        /// <summary>
        /// An index into SquareUpStrengths (0 Low, 1 Medium, 2 High).
        /// </summary>
        private static int? _mmo_global_square_strength = null;
        /// <summary>
        /// The default of 1 selects Medium, so SquareUpStrengths[1] gives 6. Nothing here bounds
        /// the value, so an index outside 0–2 is out of range for that array.
        /// </summary>
        public static int MMO_Global_Square_Strength
        {
            get => GetPreference(ref _mmo_global_square_strength, nameof(MMO_Global_Square_Strength), 1);
            set => SetPreference(ref _mmo_global_square_strength, nameof(MMO_Global_Square_Strength), value);
        }

        // Show points with high error, or automatically ignore keep recording
        private static bool? _mmo_show_error_enabled = null;
        /// <summary>
        /// IsShowStartFinishErrorEnabled reads this flag and applies it only for the four drawing
        /// modes listed there.
        /// </summary>
        public static bool MMO_Show_Error_Enabled
        {
            get => GetPreference(ref _mmo_show_error_enabled, nameof(MMO_Show_Error_Enabled), _showErrorDefault);
            set => SetPreference(ref _mmo_show_error_enabled, nameof(MMO_Show_Error_Enabled), value);
        }

        private static int? _mmo_trace_flight_point_resolution = null;
        /// <summary>
        /// This is an index from 0 to 3 into the resolution tables. GetFlightPointsDistance and
        /// both string helpers index with it directly, so a stored value outside that range throws
        /// IndexOutOfRangeException when they run.
        /// </summary>
        public static int MMO_Trace_Flight_Point_Resolution
        {
            get => GetPreference(ref _mmo_trace_flight_point_resolution, nameof(MMO_Trace_Flight_Point_Resolution), _traceFlightPointResolutionDefault);
            set => SetPreference(ref _mmo_trace_flight_point_resolution, nameof(MMO_Trace_Flight_Point_Resolution), value);
        }

        private static int? _mmo_trace_flight_point_elevation = null;
        /// <summary>
        /// Holds one of the FlightPointsElevation constants.
        /// </summary>
        public static int MMO_Trace_Flight_Point_Elevation
        {
            get => GetPreference(ref _mmo_trace_flight_point_elevation, nameof(MMO_Trace_Flight_Point_Elevation), _traceFlightPointElevationDefault);
            set => SetPreference(ref _mmo_trace_flight_point_elevation, nameof(MMO_Trace_Flight_Point_Elevation), value);
        }

        private static bool? _mmo_trace_smooth_curve = null;
        public static bool MMO_Trace_Smooth_Curve
        {
            get => GetPreference(ref _mmo_trace_smooth_curve, nameof(MMO_Trace_Smooth_Curve), _traceSmoothCurveDefault);
            set => SetPreference(ref _mmo_trace_smooth_curve, nameof(MMO_Trace_Smooth_Curve), value);
        }

        private static int? _mmo_circle_display = null;
        /// <summary>
        /// Holds one of the CircleDisplay constants. Values outside 0–3 appear as "Unknown n" in
        /// the settings report.
        /// </summary>
        public static int MMO_Circle_Display
        {
            get => GetPreference(ref _mmo_circle_display, nameof(MMO_Circle_Display), _circleDisplayDefault);
            set => SetPreference(ref _mmo_circle_display, nameof(MMO_Circle_Display), value);
        }

        private static bool? _mmo_circlearc_show_confidence = null;
        public static bool MMO_CircleArc_Show_Confidence
        {
            get => GetPreference(ref _mmo_circlearc_show_confidence, nameof(MMO_CircleArc_Show_Confidence), _circlearcShowConfidenceDefault);
            set => SetPreference(ref _mmo_circlearc_show_confidence, nameof(MMO_CircleArc_Show_Confidence), value);
        }

        private static int? _mmo_arc_display = null;
        /// <summary>
        /// Holds one of the ArcDisplay constants, 0 to 4.
        /// </summary>
        public static int MMO_Arc_Display
        {
            get => GetPreference(ref _mmo_arc_display, nameof(MMO_Arc_Display), _arcDisplayDefault);
            set => SetPreference(ref _mmo_arc_display, nameof(MMO_Arc_Display), value);
        }

        private static int? _mmo_dimension_label_size = null;
        /// <summary>
        /// Holds one of the DimensionLabel constants, 0 to 3.
        /// </summary>
        public static int MMO_Dimension_Label_Size
        {
            get => GetPreference(ref _mmo_dimension_label_size, nameof(MMO_Dimension_Label_Size), _dimensionLabelSizeDefault);
            set => SetPreference(ref _mmo_dimension_label_size, nameof(MMO_Dimension_Label_Size), value);
        }

        private static bool? _mmo_digital_notch_enabled = null;
        public static bool MMO_Digital_Notch_Enabled
        {
            get => GetPreference(ref _mmo_digital_notch_enabled, nameof(MMO_Digital_Notch_Enabled), _digitalNotchEnabledDefault);
            set => SetPreference(ref _mmo_digital_notch_enabled, nameof(MMO_Digital_Notch_Enabled), value);
        }

        private static int? _mmo_distance_projection = null;
        /// <summary>
        /// Holds one of the DistanceProjection constants and defaults to Gradient (1).
        /// </summary>
        public static int MMO_Distance_Projection
        {
            get => GetPreference(ref _mmo_distance_projection, nameof(MMO_Distance_Projection), _distanceProjectionModeDefault);
            set => SetPreference(ref _mmo_distance_projection, nameof(MMO_Distance_Projection), value);
        }

        // Setup / Show Measurement Screen Warning
        private static bool? _showWarnings;
        public static bool ShowWarnings
        {
            get => GetPreference(ref _showWarnings, nameof(ShowWarnings), _showWarningsDefault);
            set => SetPreference(ref _showWarnings, nameof(ShowWarnings), value);
        }

        // Default Path Type
        private static PathTypeOption? _defaultPathTypeOption;
        /// <summary>
        /// When this is PathTypeOption.LastUsed, DefaultPathType returns LastUsedPathType instead
        /// of its own stored value.
        /// </summary>
        public static PathTypeOption DefaultPathTypeOption
        {
            get
            {
                if (_defaultPathTypeOption == null)
                {
                    string PreferenceName = nameof(DefaultPathTypeOption);
                    // The fallback string is a BravodexPathType name, so parsing succeeds only if
                    // PathTypeOption has a member with that name. Otherwise the underlying value
                    // of the path type is cast across. Enum.TryParse also accepts numeric strings,
                    // including values no member defines.
                    var pref = Preferences.Get(PreferenceName, _defaultStartPathType.ToString());
                    if (Enum.TryParse(pref, out PathTypeOption pathOption))
                        _defaultPathTypeOption = pathOption;
                    else
                        _defaultPathTypeOption = (PathTypeOption)_defaultStartPathType;
                }

                return (PathTypeOption)_defaultPathTypeOption;
            }
            set
            {
                if (_defaultPathTypeOption != value)
                {
                    _defaultPathTypeOption = value;
                    Preferences.Set(nameof(DefaultPathTypeOption), value.ToString());
                }
            }
        }

        private static BravodexPath.BravodexPathType? _defaultPathType;
        public static BravodexPath.BravodexPathType DefaultPathType
        {
            get
            {
                // The option is checked on every read, so switching it to LastUsed takes effect at
                // once without touching this property's cache.
                if (DefaultPathTypeOption == PathTypeOption.LastUsed)
                {
                    return LastUsedPathType;
                }
                else
                {
                    if (_defaultPathType == null)
                    {
                        string PreferenceName = nameof(DefaultPathType);
                        // A missing key yields "Dot2Dot", which parses. Only unparsable stored
                        // text reaches the fallback.
                        var pref = Preferences.Get(PreferenceName, _defaultStartPathType.ToString());
                        if (Enum.TryParse(pref, out BravodexPath.BravodexPathType pathType))
                            _defaultPathType = pathType;
                        else
                            _defaultPathType = _defaultStartPathType;
                    }

                    return (BravodexPath.BravodexPathType)_defaultPathType;
                }
            }
            // The setter writes this property's own key even while the option is LastUsed. The
            // getter then keeps returning LastUsedPathType until the option changes.
            set
            {
                if (_defaultPathType != value)
                {
                    _defaultPathType = value;
                    Preferences.Set(nameof(DefaultPathType), value.ToString());
                }
            }
        }

        // Last Used Path Type
        private static BravodexPath.BravodexPathType? _lastUsedPathType;
        public static BravodexPath.BravodexPathType LastUsedPathType
        {
            get
            {
                if (_lastUsedPathType == null)
                {
                    string PreferenceName = nameof(LastUsedPathType);
                    // A missing key yields "Dot2Dot", which parses. The fallback below reads the
                    // _defaultPathType field as it stands, not the DefaultPathType property, so it
                    // holds a value only after DefaultPathType has loaded or been set.
                    var pref = Preferences.Get(PreferenceName, _defaultStartPathType.ToString());
                    if (Enum.TryParse(pref, out BravodexPath.BravodexPathType pathType))
                        _lastUsedPathType = pathType;
                    else
                        // if we didn't have a valid previously used last used type setting then use default - kind of a backup
                        _lastUsedPathType = _defaultPathType;
                }

                return (BravodexPath.BravodexPathType)_lastUsedPathType;
            }
            set
            {
                if (_lastUsedPathType != value)
                {
                    _lastUsedPathType = value;
                    Preferences.Set(nameof(LastUsedPathType), value.ToString());
                }
            }
        }

        // Setting to mute audio cues on the pod
        private static bool? _muteAudioEnabled = null;

        public static bool MuteAudioEnabled
        {
            get => GetPreference(ref _muteAudioEnabled, nameof(MuteAudioEnabled), _muteAudioDefault);
            set => SetPreference(ref _muteAudioEnabled, nameof(MuteAudioEnabled), value);
        }

        private static int? _deviceSleepTimer = null;
        /// <summary>
        /// This is an index into the DeviceSleepTimer constants. GetDeviceSleepTimerInMS clamps
        /// values above 3 and converts the result to milliseconds.
        /// </summary>
        public static int DeviceSleepTimer
        {
            get => GetPreference(ref _deviceSleepTimer, nameof(DeviceSleepTimer), _deviceSleepTimerDefault);
            set => SetPreference(ref _deviceSleepTimer, nameof(DeviceSleepTimer), value);
        }

        public enum TracePathElevationEnum
        {
            LinearHeight,
            TrueHeight
        }

        private static TracePathElevationEnum? _tracePathElevation = null;
        /// <summary>
        /// Defaults to LinearHeight through _tracePathElevationDefault.
        /// </summary>
        public static TracePathElevationEnum TracePathElevation
        {
            get => GetPreference(ref _tracePathElevation, nameof(TracePathElevation), _tracePathElevationDefault);
            set => SetPreference(ref _tracePathElevation, nameof(TracePathElevation), value);
        }

        public enum VolumeProjectionEnum
        {
            LowestPoint,
            Perimeter
        }
        /// <summary>
        /// A fixed value with no stored preference behind it.
        /// </summary>
        public static VolumeProjectionEnum VolumeProjectionDefault => VolumeProjectionEnum.Perimeter;

        /// <summary>
        /// Only Draw2D, Rectangle, Draw3D and Box consult the stored flag. Every other mode reports
        /// false, whatever the user chose.
        /// </summary>
        public static bool IsAutoCompleteEnabled(MeasurementMode mode)
        {
            switch (mode)
            {
                case MeasurementMode.Draw2D:
                case MeasurementMode.Rectangle:
                case MeasurementMode.Draw3D:
                case MeasurementMode.Box:
                    return MMO_Auto_Complete_Enabled;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same four-mode rule as IsAutoCompleteEnabled, applied to
        /// MMO_Auto_Ignore_Enabled.
        /// </summary>
        public static bool IsAutoIgnoreEnabled(MeasurementMode mode)
        {
            switch (mode)
            {
                case MeasurementMode.Draw2D:
                case MeasurementMode.Rectangle:
                case MeasurementMode.Draw3D:
                case MeasurementMode.Box:
                    return MMO_Auto_Ignore_Enabled;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same four-mode rule, applied to MMO_Show_Error_Enabled. Other modes report
        /// false even though that setting defaults to true.
        /// </summary>
        public static bool IsShowStartFinishErrorEnabled(MeasurementMode mode)
        {
            switch (mode)
            {
                case MeasurementMode.Draw2D:
                case MeasurementMode.Rectangle:
                case MeasurementMode.Draw3D:
                case MeasurementMode.Box:
                    return MMO_Show_Error_Enabled;
                default:
                    return false;
            }
        }

        // Trace Path options
        public static double[] TraceFlightPointOptions_Resolution_Metric = { 0.05, 0.1, 0.2, 0.3 };
        /// <summary>
        /// Each entry is a length in metres. For example, 2 / 32.8084 ≈ 0.061 m, which is 0.2 ft at
        /// 3.28084 ft per metre, so the table holds 0.2, 0.4, 0.7 and 1.0 ft.
        /// </summary>
        public static double[] TraceFlightPointOptions_Resolution_ImperialFeet = { 2 / 32.8084, 4 / 32.8084, 7 / 32.8084, 10 / 32.8084 };
        /// <summary>
        /// Uses 39.37 inches per metre, so the entries are 2, 4, 8 and 12 inches expressed in
        /// metres. For example, 2 / 39.37 ≈ 0.0508 m.
        /// </summary>
        public static double[] TraceFlightPointOptions_Resolution_ImperialInches = { 2 / 39.37, 4 / 39.37, 8 / 39.37, 12 / 39.37 };

        /// <summary>
        /// Picks a table from the current linear unit. Imperial units with ids 3000–3002 use the
        /// feet table, other imperial units use the inches table, and all remaining units use the
        /// metric table. The metre value is then formatted through ConvertPlainText of the unit
        /// found under 3000, 3100 or 1002. fpOption must be 0–3; for example, a metric unit with
        /// option 2 formats 0.2 m.
        /// </summary>
        public static string GetFlightPointResolutionOptionAsString(int fpOption)
        {
            var unitID = MeasuringUnitsSettings.LinearId;
            var selectedLinearUnit = ZalleVik.Units.FindLinearWithID(unitID);

            if (selectedLinearUnit.IsImperial)
            {
                if (selectedLinearUnit.Id >= 3000 && selectedLinearUnit.Id <= 3002)
                {
                    return ZalleVik.Units.FindLinearWithID(3000).ConvertPlainText(TraceFlightPointOptions_Resolution_ImperialFeet[fpOption]);
                }
                else
                {
                    return ZalleVik.Units.FindLinearWithID(3100).ConvertPlainText(TraceFlightPointOptions_Resolution_ImperialInches[fpOption]);
                }
            }
            else
            {
                return ZalleVik.Units.FindLinearWithID(1002).ConvertPlainText(TraceFlightPointOptions_Resolution_Metric[fpOption]);
            }
        }

        /// <summary>
        /// Always reads the metric table, so the distance used does not depend on the display unit.
        /// Index 1 gives 0.1 m even when the option list shows the imperial entry for index 1.
        /// </summary>
        public static double GetFlightPointsDistance() => TraceFlightPointOptions_Resolution_Metric[MMO_Trace_Flight_Point_Resolution];

        // Reset everything to the default settings
        public static void Reset()
        {
            // Nulling each cache field makes the next read go back to storage, and after the key
            // removals below, that read finds nothing and returns the default. Clearing only the
            // fields would reload the old stored values, and removing only the keys would leave
            // the cached values in use. Settings not listed here keep their current values.
            _useMoasureStick = null;
            _mmo_auto_square_strength_low = null;
            _mmo_auto_square_strength_medium = null;
            _mmo_auto_square_strength_high = null;
            _mmo_auto_square_enabled = null;
            _mmo_global_square_strength = null;
            _mmo_line_label_format = null;
            _mmo_distance_projection = null;
            _mmo_auto_ignore_enabled = null;
            _mmo_auto_complete_enabled = null;
            _mmo_show_error_enabled = null;
            _mmo_trace_flight_point_resolution = null;
            _mmo_trace_flight_point_elevation = null;
            _mmo_trace_smooth_curve = null;
            _mmo_circle_display = null;
            _mmo_dimension_label_size = null;
            _mmo_circlearc_show_confidence = null;
            _mmo_arc_display = null;
            _mmo_digital_notch_enabled = null;
            _showWarnings = null;
            _defaultPathType = null;
            _defaultPathTypeOption = null;
            _lastUsedPathType = null;
            _muteAudioEnabled = null;
            _deviceSleepTimer = null;
            _targetModeAutoRotateEnabled = null;
            _targetModeAxisDisplayEnabled = null;
            _targetModeWalkedDotsEnabled = null;
            _targetModeArrowEnabled = null;
            _timerBarDuration = null;

            // Each key must match the nameof used by its property. A key left out of this list
            // survives the reset in storage.
            Preferences.Remove(nameof(UseBravodexStick));
            Preferences.Remove(nameof(MMO_Auto_Square_Strength_Low));
            Preferences.Remove(nameof(MMO_Auto_Square_Strength_Medium));
            Preferences.Remove(nameof(MMO_Auto_Square_Strength_High));
            Preferences.Remove(nameof(MMO_Auto_Square_Enabled));
            Preferences.Remove(nameof(MMO_Global_Square_Strength));
            Preferences.Remove(nameof(MMO_Line_Label_Format));
            Preferences.Remove(nameof(MMO_Distance_Projection));
            Preferences.Remove(nameof(MMO_Auto_Ignore_Enabled));
            Preferences.Remove(nameof(MMO_Auto_Complete_Enabled));
            Preferences.Remove(nameof(MMO_Show_Error_Enabled));
            Preferences.Remove(nameof(MMO_Trace_Flight_Point_Resolution));
            Preferences.Remove(nameof(MMO_Trace_Flight_Point_Elevation));
            Preferences.Remove(nameof(MMO_Trace_Smooth_Curve));
            Preferences.Remove(nameof(MMO_Circle_Display));
            Preferences.Remove(nameof(MMO_Dimension_Label_Size));
            Preferences.Remove(nameof(MMO_CircleArc_Show_Confidence));
            Preferences.Remove(nameof(MMO_Arc_Display));
            Preferences.Remove(nameof(MMO_Digital_Notch_Enabled));
            Preferences.Remove(nameof(ShowWarnings));
            Preferences.Remove(nameof(DefaultPathType));
            Preferences.Remove(nameof(DefaultPathTypeOption));
            Preferences.Remove(nameof(LastUsedPathType));
            Preferences.Remove(nameof(MuteAudioEnabled));
            Preferences.Remove(nameof(DeviceSleepTimer));
            Preferences.Remove(nameof(TargetModeWalkedDotsEnabled));
            Preferences.Remove(nameof(TargetModeAxisDisplayEnabled));
            Preferences.Remove(nameof(TargetModeAutoRotateEnabled));
            Preferences.Remove(nameof(TargetModeArrowEnabled));
            Preferences.Remove(nameof(TimerBarDuration));
        }

        /// <summary>
        /// Writes one "Name: value" line per setting. Each property read loads from storage if its
        /// cache is empty. Int index settings go through the analytics helpers to become labels,
        /// the square strengths print as the fixed 3, 6 and 10, and DefaultPathType prints as
        /// resolved, so it shows the last used type when the option is LastUsed.
        /// </summary>
        public static void AppendSettings(StringBuilder sb)
        {
            sb.AppendLine($"{nameof(UseBravodexStick)}: {UseBravodexStick}");
            sb.AppendLine($"{nameof(DefaultPathType)}: {DefaultPathType}");
            sb.AppendLine($"{nameof(MMO_Trace_Flight_Point_Resolution)}: {GetTraceFlightPointsResolutionAnalyticsValue()}");
            sb.AppendLine($"{nameof(MMO_Trace_Flight_Point_Elevation)}: {MMO_Trace_Flight_Point_Elevation}");
            sb.AppendLine($"{nameof(MMO_Trace_Smooth_Curve)}: {MMO_Trace_Smooth_Curve}");
            sb.AppendLine($"{nameof(MMO_Auto_Ignore_Enabled)}: {MMO_Auto_Ignore_Enabled}");
            sb.AppendLine($"{nameof(MMO_Auto_Square_Strength_Low)}: {MMO_Auto_Square_Strength_Low}");
            sb.AppendLine($"{nameof(MMO_Auto_Square_Strength_Medium)}: {MMO_Auto_Square_Strength_Medium}");
            sb.AppendLine($"{nameof(MMO_Auto_Square_Strength_High)}: {MMO_Auto_Square_Strength_High}");
            sb.AppendLine($"{nameof(MuteAudioEnabled)}: {MuteAudioEnabled}");
            sb.AppendLine($"{nameof(DeviceSleepTimer)}: {GetDeviceSleepTimerAnalyticsValue()}");
            sb.AppendLine($"{nameof(MMO_Dimension_Label_Size)}: {GetDimensionLabelSizeAnalyticsValue()}");
            sb.AppendLine($"{nameof(MMO_Line_Label_Format)}: {GetGlobalLineLabelAnalyticsValue()}");
            sb.AppendLine($"{nameof(ShowWarnings)}: {ShowWarnings}");
            sb.AppendLine($"{nameof(MMO_Distance_Projection)}: {GetDistanceProjectionModeAnalyticsValue()}");
            sb.AppendLine($"{nameof(MMO_Auto_Complete_Enabled)}: {MMO_Auto_Complete_Enabled}");
            sb.AppendLine($"{nameof(MMO_Show_Error_Enabled)}: {MMO_Show_Error_Enabled}");
            sb.AppendLine($"{nameof(MMO_Circle_Display)}: {GetCircleDisplayAnalyticsValue()}");
            sb.AppendLine($"{nameof(MMO_CircleArc_Show_Confidence)}: {MMO_CircleArc_Show_Confidence}");
            sb.AppendLine($"{nameof(MMO_Arc_Display)}: {GetArcDisplayAnalyticsValue()}");
            sb.AppendLine($"{nameof(MMO_Digital_Notch_Enabled)}: {MMO_Digital_Notch_Enabled}");
            sb.AppendLine($"{nameof(TargetModeWalkedDotsEnabled)}: {TargetModeWalkedDotsEnabled}");
            sb.AppendLine($"{nameof(TargetModeAxisDisplayEnabled)}: {TargetModeAxisDisplayEnabled}");
            sb.AppendLine($"{nameof(TargetModeAutoRotateEnabled)}: {TargetModeAutoRotateEnabled}");
            sb.AppendLine($"{nameof(TargetModeArrowEnabled)}: {TargetModeArrowEnabled}");
            sb.AppendLine($"{nameof(TimerBarDuration)}: {TimerBarDuration}");
        }

        /// <summary>
        /// Cancel, and any undefined value the parser accepted, falls to the default branch, giving
        /// for example "Unknown Cancel".
        /// </summary>
        private static string GetGlobalLineLabelAnalyticsValue()
        {
            switch (MMO_Line_Label_Format)
            {
                case LineLabels.None:
                    return "No Line Labels";
                case LineLabels.Dimension:
                    return "Dimensions";
                case LineLabels.SideNumber:
                    return "Side Numbers";
                default:
                    return $"Unknown {MMO_Line_Label_Format}";
            }
        }

        /// <summary>
        /// Chooses the table by the same unit rule as GetFlightPointResolutionOptionAsString. The
        /// stored index is used unchecked, so a value outside 0–3 throws here as well.
        /// </summary>
        private static string GetTraceFlightPointsResolutionAnalyticsValue()
        {
            var resolution = MMO_Trace_Flight_Point_Resolution;
            var unitID = MeasuringUnitsSettings.LinearId;
            var selectedLinearUnit = ZalleVik.Units.FindLinearWithID(unitID);

            if (selectedLinearUnit.IsImperial)
            {
                if (selectedLinearUnit.Id >= 3000 && selectedLinearUnit.Id <= 3002)
                {
                    return $"{TraceFlightPointOptions_Resolution_ImperialFeet[resolution]} ft";
                }
                else
                {
                    return $"{TraceFlightPointOptions_Resolution_ImperialInches[resolution]} inches";
                }
            }
            else
            {
                return $"{TraceFlightPointOptions_Resolution_Metric[resolution]} m";
            }
        }

        /// <summary>
        /// A value outside the constants is reported as "Unknown" followed by the number, rather
        /// than failing the whole report.
        /// </summary>
        private static string GetCircleDisplayAnalyticsValue()
        {
            switch (MMO_Circle_Display)
            {
                case CircleDisplayRadius:
                    return "Radius";
                case CircleDisplayDiameter:
                    return "Diameter";
                case CircleDisplayCircumference:
                    return "Circumference";
                case CircleDisplayArea:
                    return "Area";
                default:
                    return $"Unknown {MMO_Circle_Display}";
            }
        }

        /// <summary>
        /// The cases match by value, so their order does not matter. Unlisted values are reported
        /// as "Unknown n".
        /// </summary>
        private static string GetArcDisplayAnalyticsValue()
        {
            switch (MMO_Arc_Display)
            {
                case ArcDisplayArcAngle:
                    return "Arc Angle";
                case ArcDisplayArcLength:
                    return "Arc Length";
                case ArcDisplayChordLength:
                    return "Chord Length";
                case ArcDisplayRadius:
                    return "Radius";
                case ArcDisplaySegmentArea:
                    return "Segment Area";
                default:
                    return $"Unknown {MMO_Arc_Display}";
            }
        }

        /// <summary>
        /// Unlisted values are reported as "Unknown n", for example "Unknown 5".
        /// </summary>
        private static string GetDimensionLabelSizeAnalyticsValue()
        {
            switch (MMO_Dimension_Label_Size)
            {
                case DimensionLabelXSmall:
                    return "Extra Small";
                case DimensionLabelSmall:
                    return "Small";
                case DimensionLabelMedium:
                    return "Medium";
                case DimensionLabelLarge:
                    return "Large";
                default:
                    return $"Unknown {MMO_Dimension_Label_Size}";
            }
        }

        /// <summary>
        /// Only 0 and 1 have labels. Any other stored value is reported as "Unknown n".
        /// </summary>
        private static string GetDistanceProjectionModeAnalyticsValue()
        {
            switch (MMO_Distance_Projection)
            {
                case DistanceProjectionPlan:
                    return "Plan";
                case DistanceProjectionGradient:
                    return "Gradient";
                default:
                    return $"Unknown {MMO_Distance_Projection}";
            }
        }

        /// <summary>
        /// Values above FiveMinutes (3) are clamped, and the clamp is written back through the
        /// setter, so the stored value changes too. For example, a stored 7 becomes 3 and returns
        /// 300 000 ms. Negative values are not clamped and land in the default branch, returning
        /// 120 000 ms.
        /// </summary>
        public static int GetDeviceSleepTimerInMS()
        {
            if (DeviceSleepTimer > DeviceSleepTimerFiveMinutes)
            {
                DeviceSleepTimer = DeviceSleepTimerFiveMinutes;
            }

            switch (DeviceSleepTimer)
            {
                case DeviceSleepTimerThirtySeconds:
                    return 30 * 1000;
                case DeviceSleepTimerOneMinute:
                    return 60 * 1000;
                case DeviceSleepTimerTwoMinutes:
                    return 2 * 60 * 1000;
                case DeviceSleepTimerFiveMinutes:
                    return 5 * 60 * 1000;
                default:
                    return 2 * 60 * 1000;
            }
        }

        /// <summary>
        /// Values with no case report "Two Minutes", which matches the fallback duration of
        /// GetDeviceSleepTimerInMS.
        /// </summary>
        private static string GetDeviceSleepTimerAnalyticsValue()
        {
            switch (DeviceSleepTimer)
            {
                case DeviceSleepTimerOneMinute:
                    return "One Minute";
                case DeviceSleepTimerTwoMinutes:
                    return "Two Minutes";
                case DeviceSleepTimerFiveMinutes:
                    return "Five Minutes";
                default:
                    return "Two Minutes";
            }
        }

        /// <summary>
        /// Target mode always uses TimerBarDuration.Default. For other modes the module comes from
        /// the deep link: if the active query names no device, the current module is used;
        /// otherwise it is the first of CurrentModules whose Name matches ignoring case. The stored
        /// duration applies only when that module IsProModule or
        /// DeveloperSettings.PretendM2ProSelected is set. With no matching module and no pretend
        /// flag, the result is Default.
        /// </summary>
        public static TimerBarDuration GetTimerBarDuration(MeasurementMode mode)
        {
            if (mode == MeasurementMode.Target) return TimerBarDuration.Default;

            var deviceName = string.IsNullOrEmpty(DeepLinkService?.ActiveQuery?.Device) ?
                DeviceController.CurrentModule() :
                DeviceController.CurrentModules?.FirstOrDefault(x => string.Equals(
                    x.Name,
                    DeepLinkService?.ActiveQuery?.Device,
                    StringComparison.InvariantCultureIgnoreCase));
            // deviceName holds a module object, not a string. Comparing IsProModule with true
            // makes a null module count as not pro.
            return deviceName?.IsProModule == true || DeveloperSettings.PretendM2ProSelected
                ? TimerBarDuration
                : TimerBarDuration.Default;
        }
    }
}
