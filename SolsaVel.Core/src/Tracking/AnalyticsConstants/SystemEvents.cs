/*
 * Adds the SystemEvents nested class to the partial AnalyticsConstants class, holding event names
 * as static readonly strings read at run time. The first block pairs Started, Failed and Completed
 * names for firmware and calibration update and recovery. Later ones name Bluetooth and sensor
 * data errors, crashes, a rotate prompt, MTU and compass state.
 */
namespace SolsaVel.Core;

public static partial class AnalyticsConstants {

public static class SystemEvents
{
    public static readonly string ModuleRegistrationFailedEvent = "Module Registration Failed";
    public static readonly string ModuleDisconnectedEvent = "Module Disconnected";
    public static readonly string MeasurementFailedEvent = "Measurement Failed";
    public static readonly string LibraryErrorEvent = "Library Error";
    public static readonly string FirmwareUpdateStartedEvent = "Firmware Update Started";
    public static readonly string FirmwareUpdateFailedEvent = "Firmware Update Failed";
    public static readonly string FirmwareUpdateCompletedEvent = "Firmware Update Completed";
    public static readonly string FirmwareRecoveryStartedEvent = "Firmware Recovery Started";
    public static readonly string FirmwareRecoveryFailedEvent = "Firmware Recovery Failed";
    public static readonly string FirmwareRecoveryCompletedEvent = "Firmware Recovery Completed";
    public static readonly string CalibrationUpdateStartedEvent = "Calibration Update Started";
    public static readonly string CalibrationUpdateFailedEvent = "Calibration Update Failed";
    public static readonly string CalibrationUpdateCompletedEvent = "Calibration Update Completed";
    public static readonly string CalibrationRecoveryStartedEvent = "Calibration Recovery Started";
    public static readonly string CalibrationRecoveryFailedEvent = "Calibration Recovery Failed";
    public static readonly string CalibrationRecoveryCompletedEvent = "Calibration Recovery Completed";

    public static readonly string BluetoothDeviceConnectionErrorEvent = "Bluetooth Device Connection Error";
    /// <summary>
    /// The bracketed detail is part of the text, which makes the two BLE error names distinct
    /// strings.
    /// </summary>
    public static readonly string BleErrorMissingSamplesEvent = "BLE Error (Missing Samples)";
    public static readonly string BleErrorCorruptDataEvent = "BLE Error (Corrupt Data)";
    public static readonly string SaturationGyroErrorEvent = "Saturation Gyro Data Error";
    public static readonly string SaturationAccelErrorEvent = "Saturation Acceleration Data Error";
    public static readonly string ApplicationCrashedEvent = "Application Crashed";
    /// <summary>
    /// Its text, An Unexpected Error Occurred, is a sentence rather than the field name.
    /// </summary>
    public static readonly string UnexpectedExceptionEvent = "An Unexpected Error Occurred";
    /// <summary>
    /// The text is Rotate Prompt Shown; the words Turn On Dialog appear only in the name.
    /// </summary>
    public static readonly string RotateTurnOnDialogShownEvent = "Rotate Prompt Shown";

    /// <summary>
    /// This field and the three compass names below carry no Event suffix.
    /// </summary>
    public static readonly string DeviceMtu = "Device MTU";

    public static readonly string CompassUnsupported = "Compass Unsupported";
    public static readonly string CompassFailure = "Compass Failure";
    public static readonly string CompassStarted = "Compass Started";
}
}
