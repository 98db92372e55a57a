/*
 * Exposes app-wide, device-local settings as static properties backed by a preferences service
 * that is taken from the MvvmCross IoC container on first use. Most properties pair a public
 * accessor with a nullable static backing field. They pass both to GetPreference/SetPreference,
 * using the property name as the key and a default for when nothing is stored. The sort, filter,
 * locale and most-recent-project settings are written by hand. They keep the loaded value in their
 * field, and the enums are stored as their name strings. Reset nulls a set of backing fields and
 * removes the matching keys, while AppendSettings writes a readable "Name: value" dump of current
 * settings.
 */
using System;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Locale;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using static SolsaVel.Core.Strings.Localisation;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.Settings;

public static class AppDeviceSettings
{
    /// <summary>
    /// These are the stored values of Theme, and each one also indexes ThemeStrings, so
    /// ThemeStrings must keep this order: 0 is system default, 1 is dark, 2 is light.
    /// </summary>
    public const int ThemeAuto = 0;
    public const int ThemeDark = 1;
    public const int ThemeLight = 2;
    public static string[] ThemeStrings = { "Use System Default", "Dark", "Light" };

    /// <summary>
    /// These are public, non-readonly statics, so any caller can change these length limits at run
    /// time.
    /// </summary>
    public static int Max_Project_Name_Length = 32;
    public static int Max_File_Name_Length = 64;

    private static IPreferencesService _preferencesService;
    /// <summary>
    /// The service is resolved lazily rather than in a static initializer, so the class can be
    /// loaded before the container is set up as long as no setting is read or written; after the
    /// first resolve the same instance is reused.
    /// </summary>
    private static IPreferencesService Preferences =>
        _preferencesService ?? (_preferencesService = MvvmCross.Mvx.IoCProvider.Resolve<IPreferencesService>());

    /// <summary>
    /// These are the defaults returned by the matching getters when no value has been stored.
    /// </summary>
    private static bool _analyticsOnDefault = true;
    private static bool _showModulesInMeasurementsDefault = true;
    private static bool _defaultMeasurementListLayout = true;
    private static bool _showSurfaceInGreyscaleDefault = false;
    private static ScaleGridMode _defaultScaleGridMode = ScaleGridMode.Minor;
    /// <summary>
    /// The property name is the storage key, so renaming a property changes its key and previously
    /// stored values are no longer found.
    /// </summary>
    public static ScaleGridMode ScaleGridMode { get => _scaleGridMode.GetPreference(nameof(ScaleGridMode), _defaultScaleGridMode); set => _scaleGridMode.SetPreference(nameof(ScaleGridMode), value); }
    static ScaleGridMode? _scaleGridMode;

    public static ViewModels.BravodexDevice.TurnOnMethod LastConnectedTurnOnMethod
    { get => _lastConnectedTurnOnMethod.GetPreference(nameof(LastConnectedTurnOnMethod), ViewModels.BravodexDevice.TurnOnMethod.Rotate); set => _lastConnectedTurnOnMethod.SetPreference(nameof(LastConnectedTurnOnMethod), value); }
    static ViewModels.BravodexDevice.TurnOnMethod? _lastConnectedTurnOnMethod;

    public static bool HasShownBluetoothDialog { get => _hasShownBluetoothDialog.GetPreference(nameof(HasShownBluetoothDialog), false); set => _hasShownBluetoothDialog.SetPreference(nameof(HasShownBluetoothDialog), value); }
    static bool? _hasShownBluetoothDialog;

    /// <summary>
    /// When nothing is stored, DateTime.MinValue is returned, which is earlier than any real date.
    /// </summary>
    public static DateTime TurnOnMethodPromptDeferralDate
    { get => _turnOnMethodPromptDeferralDate.GetPreference(nameof(TurnOnMethodPromptDeferralDate), DateTime.MinValue); set => _turnOnMethodPromptDeferralDate.SetPreference(nameof(TurnOnMethodPromptDeferralDate), value); }
    static DateTime? _turnOnMethodPromptDeferralDate;

    public static Services.Models.Firmware.UpdateDeferralPreference FirmwareUpdateDeferralPreference
    { get => _firmwareUpdateDeferralPreference.GetPreference(nameof(FirmwareUpdateDeferralPreference), Services.Models.Firmware.UpdateDeferralPreference.NextTime); set => _firmwareUpdateDeferralPreference.SetPreference(nameof(FirmwareUpdateDeferralPreference), value); }
    static Services.Models.Firmware.UpdateDeferralPreference? _firmwareUpdateDeferralPreference;

    public static DateTime FirmwareUpdateDeferralDate
    { get => _firmwareUpdateDeferralDate.GetPreference(nameof(FirmwareUpdateDeferralDate), DateTime.MinValue); set => _firmwareUpdateDeferralDate.SetPreference(nameof(FirmwareUpdateDeferralDate), value); }
    static DateTime? _firmwareUpdateDeferralDate;

    /// <summary>
    /// Kept per module ID; 100 (the default) means the last update finished.
    /// </summary>
    public static int GetFirmwareUpdateProgress(int moduleId) => Preferences.Get($"FirmwareUpdateProgress_{moduleId}", 100);
    /// <summary>
    /// The key is built from the module ID, so module 3 uses "FirmwareUpdateProgress_3" and each
    /// module keeps its own value.
    /// </summary>
    public static void SetFirmwareUpdateProgress(int moduleId, int progress) => Preferences.Set($"FirmwareUpdateProgress_{moduleId}", progress);
    /// <summary>
    /// This is stored per module under "FirmwareIgnoreVersion_{moduleId}"; this class has no
    /// matching getter, and Reset does not remove these per-module keys.
    /// </summary>
    public static void SetFirmwareIgnoreVersion(int moduleId, string version) => Preferences.Set($"FirmwareIgnoreVersion_{moduleId}", version);

    public static int Theme { get => _theme.GetPreference(nameof(Theme), ThemeAuto); set => _theme.SetPreference(nameof(Theme), value); }
    static int? _theme;

    public static bool HasCrashed { get => _hasCrashed.GetPreference(nameof(HasCrashed), false); set => _hasCrashed.SetPreference(nameof(HasCrashed), value); }
    static bool? _hasCrashed;

    public static bool HasTrackedFirstLaunchDate { get => _hasTrackedFirstLaunchDate.GetPreference(nameof(HasTrackedFirstLaunchDate), false); set => _hasTrackedFirstLaunchDate.SetPreference(nameof(HasTrackedFirstLaunchDate), value); }
    static bool? _hasTrackedFirstLaunchDate;

    /// <summary>
    /// The default is DateTime.Now at the moment of reading, so until a value is stored each read
    /// can return a different time.
    /// </summary>
    public static DateTime FirstLaunchDate { get => _firstLaunchDate.GetPreference(nameof(FirstLaunchDate), DateTime.Now); set => _firstLaunchDate.SetPreference(nameof(FirstLaunchDate), value); }
    static DateTime? _firstLaunchDate;

    public static int TotalLaunchCount { get => _totalLaunchCount.GetPreference(nameof(TotalLaunchCount), 0); set => _totalLaunchCount.SetPreference(nameof(TotalLaunchCount), value); }
    static int? _totalLaunchCount;

    public static bool AnalyticsEnabled { get => _analyticsEnabled.GetPreference(nameof(AnalyticsEnabled), _analyticsOnDefault); set => _analyticsEnabled.SetPreference(nameof(AnalyticsEnabled), value); }
    static bool? _analyticsEnabled;

    public static bool ShowModulesInMeasurements { get => _showModulesInMeasurements.GetPreference(nameof(ShowModulesInMeasurements), _showModulesInMeasurementsDefault); set => _showModulesInMeasurements.SetPreference(nameof(ShowModulesInMeasurements), value); }
    static bool? _showModulesInMeasurements;

    public static bool ShowSurfaceInGreyscale { get => _showSurfaceInGreyscale.GetPreference(nameof(ShowSurfaceInGreyscale), _showSurfaceInGreyscaleDefault); set => _showSurfaceInGreyscale.SetPreference(nameof(ShowSurfaceInGreyscale), value); }
    static bool? _showSurfaceInGreyscale;

    public static bool LoadMeasurementsIsAscending { get => _loadMeasurementsIsAscending.GetPreference(nameof(LoadMeasurementsIsAscending), false); set => _loadMeasurementsIsAscending.SetPreference(nameof(LoadMeasurementsIsAscending), value); }
    static bool? _loadMeasurementsIsAscending;

    /// <summary>
    /// This is written by hand so the enum is stored by name: the cached field is filled from
    /// Preferences on the first read and reused afterwards.
    /// </summary>
    public static SortBy LoadMeasurementsSortBy
    {
        get
        {
            if (_loadMeasurementsSortBy is null)
            {
                // The stored text is the enum member name, with the name of SortBy.Name as the
                // fallback when the key is absent.
                var stored = Preferences.Get("LoadMeasurementsSortBy", SortBy.Name.ToString());
                // Stored text that does not parse, such as a name no longer in the enum, falls
                // back to SortBy.Name; Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse(stored, out SortBy parsed))
                    _loadMeasurementsSortBy = parsed;
                else
                    _loadMeasurementsSortBy = SortBy.Name;
            }
            return _loadMeasurementsSortBy.Value;
        }
        set
        {
            // It only writes when the value differs from the cached one; before the first read the
            // cache is null, so the first set always writes.
            if (_loadMeasurementsSortBy != value)
            {
                _loadMeasurementsSortBy = value;
                Preferences.Set("LoadMeasurementsSortBy", value.ToString());
            }
        }
    }
    static SortBy? _loadMeasurementsSortBy;

    public static FilterBy LoadMeasurementsFilterBy
    {
        get
        {
            if (_loadMeasurementsFilterBy is null)
            {
                // This follows the same pattern as the sort setting: the value is stored by name,
                // the fallback is FilterBy.None, and text that does not parse also becomes None.
                var stored = Preferences.Get("LoadMeasurementsFilterBy", FilterBy.None.ToString());
                if (Enum.TryParse(stored, out FilterBy parsed))
                    _loadMeasurementsFilterBy = parsed;
                else
                    _loadMeasurementsFilterBy = FilterBy.None;
            }
            return _loadMeasurementsFilterBy.Value;
        }
        set
        {
            if (_loadMeasurementsFilterBy != value)
            {
                _loadMeasurementsFilterBy = value;
                Preferences.Set("LoadMeasurementsFilterBy", value.ToString());
            }
        }
    }
    static FilterBy? _loadMeasurementsFilterBy;


    /// <summary>
    /// The getter returns false whatever was stored, while the setter still persists the value
    /// under the property name.
    /// </summary>
    public static bool AndroidExperimentalGPUSkiaRenderer { get => false; set => _androidExperimentalGPUSkiaRenderer.SetPreference(nameof(AndroidExperimentalGPUSkiaRenderer), value); }
    static bool? _androidExperimentalGPUSkiaRenderer;

    public static bool MeasurementListLayout { get => _measurementListLayout.GetPreference(nameof(MeasurementListLayout), _defaultMeasurementListLayout); set => _measurementListLayout.SetPreference(nameof(MeasurementListLayout), value); }
    static bool? _measurementListLayout;

    public static AppLocale CurrentLocale
    {
        get
        {
            // This returns AppLocale.Default without reading the stored "CurrentLocale" value or
            // _currentLocale.
            return AppLocale.Default;
        }
        set
        {
            // The comparison is against the cached field, which stays null until a set, so the
            // first set always persists and resets strings.
            if (_currentLocale != value)
            {
                _currentLocale = value;
                // The locale is stored as its string form, and StringService.ResetStrings runs
                // only after both the field and the preference are updated.
                Preferences.Set("CurrentLocale", value.ToString());
                StringService.ResetStrings();
            }
        }
    }
    static AppLocale? _currentLocale;

    public static string MostRecentProject
    {
        get
        {
            // Load from preferences if not already cached
            if (_mostRecentProject == null)
            {
                // A stored null leaves the cache null, so every read of an unset value goes back
                // to Preferences.
                _mostRecentProject = Preferences.Get<string>("MostRecentProject", null);
            }
            return _mostRecentProject;
        }
        set
        {
            // When both the cache and the new value are null, nothing is written, so setting null
            // does not clear a stored project that has not been read yet.
            if (_mostRecentProject != value)
            {
                _mostRecentProject = value;
                Preferences.Set("MostRecentProject", value);
            }
        }
    }
    static string _mostRecentProject = null;

    /// <summary>
    /// It nulls the cached fields first so the next read goes back to Preferences, then removes
    /// each key. The literal keys must match the property names used as keys elsewhere in this
    /// class. Settings not listed here, such as LoadMeasurementsFilterBy, MostRecentProject,
    /// HasShownBluetoothDialog and the firmware settings, keep their values.
    /// </summary>
    public static void Reset()
    {
        _theme = null;
        _hasCrashed = null;
        _hasTrackedFirstLaunchDate = null;
        _firstLaunchDate = null;
        _totalLaunchCount = null;
        _analyticsEnabled = null;
        _showModulesInMeasurements = null;
        _androidExperimentalGPUSkiaRenderer = null;
        _measurementListLayout = null;
        _currentLocale = null;
        _loadMeasurementsIsAscending = null;
        _loadMeasurementsSortBy = null;
        _showSurfaceInGreyscale = null;
        _turnOnMethodPromptDeferralDate = null;
        _scaleGridMode = null;

        Preferences.Remove("Theme");
        Preferences.Remove("HasCrashed");
        Preferences.Remove("HasTrackedFirstLaunchDate");
        Preferences.Remove("FirstLaunchDate");
        Preferences.Remove("TotalLaunchCount");
        Preferences.Remove("AnalyticsEnabled");
        Preferences.Remove("ShowModulesInMeasurements");
        Preferences.Remove("AndroidExperimentalGPUSkiaRenderer");
        Preferences.Remove("MeasurementListLayout");
        Preferences.Remove("CurrentLocale");
        Preferences.Remove("LoadMeasurementsIsAscending");
        Preferences.Remove("LoadMeasurementsSortBy");
        Preferences.Remove("ShowSurfaceInGreyscale");
        Preferences.Remove("TurnOnMethodPromptDeferralDate");
        Preferences.Remove("ScaleGridMode");
    }

    /// <summary>
    /// The first lines come from CoachSettings, and the rest read this class's own properties.
    /// Reading LoadMeasurementsSortBy here loads and caches it if it was not read before.
    /// </summary>
    public static void AppendSettings(System.Text.StringBuilder sb)
    {
        sb.AppendLine($"{nameof(CoachSettings.ShowTips)}: {CoachSettings.ShowTips}"); ;
        sb.AppendLine($"{nameof(CoachSettings.ShowTipSupport)}: {CoachSettings.ShowTipSupport}"); ;
        sb.AppendLine($"{nameof(CoachSettings.ShowTipSmallError)} :  {CoachSettings.ShowTipSmallError}"); ;
        sb.AppendLine($"{nameof(CoachSettings.ShowTipRotate)} :  {CoachSettings.ShowTipRotate}"); ;
        sb.AppendLine($"{nameof(CoachSettings.ShowTipIncAccuracy)}  :   {CoachSettings.ShowTipIncAccuracy}"); ;
        sb.AppendLine($"{nameof(CoachSettings.ShowTipVeryLargeError)}  :   {CoachSettings.ShowTipVeryLargeError}"); ;
        sb.AppendLine($"{nameof(CoachSettings.ShowTipChangePathType)}  :   {CoachSettings.ShowTipChangePathType}"); ;
        sb.AppendLine($"{nameof(AnalyticsEnabled)}: {AnalyticsEnabled}");
        sb.AppendLine($"{nameof(TurnOnMethodPromptDeferralDate)}: {TurnOnMethodPromptDeferralDate}");
        sb.AppendLine($"{nameof(ShowModulesInMeasurements)}: {ShowModulesInMeasurements}");
        sb.AppendLine($"{nameof(ShowSurfaceInGreyscale)}: {ShowSurfaceInGreyscale}");
        sb.AppendLine($"{nameof(AndroidExperimentalGPUSkiaRenderer)}: {AndroidExperimentalGPUSkiaRenderer}");
        sb.AppendLine($"{nameof(MeasurementListLayout)}: {MeasurementListLayout}");
        sb.AppendLine($"{nameof(CurrentLocale)}: {CurrentLocale}");
        sb.AppendLine($"{nameof(LoadMeasurementsIsAscending)}: {LoadMeasurementsIsAscending}");
        sb.AppendLine($"{nameof(LoadMeasurementsSortBy)}: {LoadMeasurementsSortBy}");
        sb.AppendLine($"{nameof(LastConnectedTurnOnMethod)}: {LastConnectedTurnOnMethod}");
        sb.AppendLine($"{nameof(ScaleGridMode)}: {ScaleGridMode}");
        sb.AppendLine($"{nameof(Theme)}: {GetThemeAnalyticsValue()}");
    }

    /// <summary>
    /// Theme is turned into a label by index. For example, 1 gives "Dark", while a stored 5 or -1
    /// gives "Unknown 5" or "Unknown -1" instead of throwing.
    /// </summary>
    private static string GetThemeAnalyticsValue()
    {
        if (Theme >= 0 && Theme < ThemeStrings.Length)
            return ThemeStrings[Theme].ToString();
        else
            return $"Unknown {Theme}";
    }
}
