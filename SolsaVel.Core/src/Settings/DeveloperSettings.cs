using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Target;

namespace SolsaVel.Core.Settings;

/// <summary>
/// Developer switches, stored like the other settings under their property names. All are off
/// by default.
/// </summary>
public static class DeveloperSettings
{
    private static IPreferencesService _preferencesService;
    private static IPreferencesService Preferences => _preferencesService ??= MvvmCross.Mvx.IoCProvider.Resolve<IPreferencesService>();

    public static bool AlwaysShowFirmwareUpdateDialog { get => _alwaysShowFirmwareUpdateDialog.GetPreference(nameof(AlwaysShowFirmwareUpdateDialog), false); set => _alwaysShowFirmwareUpdateDialog.SetPreference(nameof(AlwaysShowFirmwareUpdateDialog), value); }
    static bool? _alwaysShowFirmwareUpdateDialog;

    public static bool DisconnectImmediately { get => _disconnectImmediately.GetPreference(nameof(DisconnectImmediately), false); set => _disconnectImmediately.SetPreference(nameof(DisconnectImmediately), value); }
    static bool? _disconnectImmediately;

    public static bool EnableFullVerboseBLELogging { get => _enableFullVerboseBLELogging.GetPreference(nameof(EnableFullVerboseBLELogging), false); set => _enableFullVerboseBLELogging.SetPreference(nameof(EnableFullVerboseBLELogging), value); }
    static bool? _enableFullVerboseBLELogging;

    public static bool FloorplanOptionEnabled { get => _floorplanOptionEnabled.GetPreference(nameof(FloorplanOptionEnabled), false); set => _floorplanOptionEnabled.SetPreference(nameof(FloorplanOptionEnabled), value); }
    static bool? _floorplanOptionEnabled;

    public static bool GpsCapture { get => _gpsCapture.GetPreference(nameof(GpsCapture), false); set => _gpsCapture.SetPreference(nameof(GpsCapture), value); }
    static bool? _gpsCapture;

    /// <summary>
    /// Smallest step, in metres, of the search for the level where cut equals fill.
    /// </summary>
    public static float NettZeroCutFillStepSize { get => _nettZeroCutFillStepSize.GetPreference(nameof(NettZeroCutFillStepSize), 0.001f); set => _nettZeroCutFillStepSize.SetPreference(nameof(NettZeroCutFillStepSize), value); }
    static float? _nettZeroCutFillStepSize;

    public static bool PretendM2ProSelected { get => _pretendM2ProSelected.GetPreference(nameof(PretendM2ProSelected), false); set => _pretendM2ProSelected.SetPreference(nameof(PretendM2ProSelected), value); }
    static bool? _pretendM2ProSelected;

    public static bool RepeatFirmwareUpdates { get => _repeatFirmwareUpdates.GetPreference(nameof(RepeatFirmwareUpdates), false); set => _repeatFirmwareUpdates.SetPreference(nameof(RepeatFirmwareUpdates), value); }
    static bool? _repeatFirmwareUpdates;

    public static bool RotateDialogPromptQuickTimeout { get => _rotateDialogPromptQuickTimeout.GetPreference(nameof(RotateDialogPromptQuickTimeout), false); set => _rotateDialogPromptQuickTimeout.SetPreference(nameof(RotateDialogPromptQuickTimeout), value); }
    static bool? _rotateDialogPromptQuickTimeout;

    public static bool ShowClipRegion { get => _showClipRegion.GetPreference(nameof(ShowClipRegion), false); set => _showClipRegion.SetPreference(nameof(ShowClipRegion), value); }
    static bool? _showClipRegion;

    public static bool SimulateCorruptFirmware { get => _simulateCorruptFirmware.GetPreference(nameof(SimulateCorruptFirmware), false); set => _simulateCorruptFirmware.SetPreference(nameof(SimulateCorruptFirmware), value); }
    static bool? _simulateCorruptFirmware;

    public static bool SimulateDeviceCompassDisabled { get => _simulateDeviceCompassDisabled.GetPreference(nameof(SimulateDeviceCompassDisabled), false); set => _simulateDeviceCompassDisabled.SetPreference(nameof(SimulateDeviceCompassDisabled), value); }
    static bool? _simulateDeviceCompassDisabled;

    public static bool TargetMode { get => _targetMode.GetPreference(nameof(TargetMode), false); set => _targetMode.SetPreference(nameof(TargetMode), value); }
    static bool? _targetMode;

    /// <summary>
    /// Stored as JSON; assign a new list to store a change.
    /// </summary>
    public static List<Target> Targets
    {
        get => _targets ??= JsonConvert.DeserializeObject<List<Target>>(Preferences.Get(nameof(Targets), "[]")) ?? new List<Target>();
        set
        {
            _targets = value;
            Preferences.Set(nameof(Targets), JsonConvert.SerializeObject(value));
        }
    }
    static List<Target> _targets;

    /// <summary>
    /// Back to the defaults: every switch off and no targets.
    /// </summary>
    public static void Reset()
    {
        AlwaysShowFirmwareUpdateDialog = DisconnectImmediately = EnableFullVerboseBLELogging = FloorplanOptionEnabled = GpsCapture = false;
        PretendM2ProSelected = RepeatFirmwareUpdates = RotateDialogPromptQuickTimeout = ShowClipRegion = false;
        SimulateCorruptFirmware = SimulateDeviceCompassDisabled = TargetMode = false;
        NettZeroCutFillStepSize = 0.001f;
        Targets = new List<Target>();
    }

    public static void AppendSettings(StringBuilder sb)
    {
        sb.AppendLine($"{nameof(AlwaysShowFirmwareUpdateDialog)}: {AlwaysShowFirmwareUpdateDialog}");
        sb.AppendLine($"{nameof(DisconnectImmediately)}: {DisconnectImmediately}");
        sb.AppendLine($"{nameof(EnableFullVerboseBLELogging)}: {EnableFullVerboseBLELogging}");
        sb.AppendLine($"{nameof(FloorplanOptionEnabled)}: {FloorplanOptionEnabled}");
        sb.AppendLine($"{nameof(GpsCapture)}: {GpsCapture}");
        sb.AppendLine($"{nameof(NettZeroCutFillStepSize)}: {NettZeroCutFillStepSize}");
        sb.AppendLine($"{nameof(PretendM2ProSelected)}: {PretendM2ProSelected}");
        sb.AppendLine($"{nameof(RepeatFirmwareUpdates)}: {RepeatFirmwareUpdates}");
        sb.AppendLine($"{nameof(RotateDialogPromptQuickTimeout)}: {RotateDialogPromptQuickTimeout}");
        sb.AppendLine($"{nameof(ShowClipRegion)}: {ShowClipRegion}");
        sb.AppendLine($"{nameof(SimulateCorruptFirmware)}: {SimulateCorruptFirmware}");
        sb.AppendLine($"{nameof(SimulateDeviceCompassDisabled)}: {SimulateDeviceCompassDisabled}");
        sb.AppendLine($"{nameof(TargetMode)}: {TargetMode}");
        sb.AppendLine($"{nameof(Targets)}: {JsonConvert.SerializeObject(Targets)}");
    }
}
