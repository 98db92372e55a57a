/*
 * Holds the text keys for analytics properties as static readonly strings under
 * AnalyticsConstants.Properties, while the other AnalyticsConstants files add SystemEvents,
 * UserEvents and Values to the same partial class. Each field only pairs a name with its text and
 * has no logic. Because the fields are static readonly rather than const, each value is read at
 * run time, so consumers see a changed value without recompiling. For the same reason the fields
 * cannot serve as switch case labels or attribute arguments. A few keys share the same text, as
 * noted at those fields.
 */
namespace SolsaVel.Core;

public static partial class AnalyticsConstants {

/// <summary>
/// A static class cannot be instantiated, and its field initializers run before the first access to
/// any of its fields.
/// </summary>
public static class Properties
{
    /// <summary>
    /// Each value is the exact key text, mostly title-cased words separated by spaces, though
    /// ErrorVectorProperty joins two words without one.
    /// </summary>
    public static readonly string AppVersionProperty = "App Version";
    public static readonly string BootMethodProperty = "Boot Method";
    public static readonly string ContextProperty = "Context";
    public static readonly string DeviceManufacturerProperty = "Device Manufacturer";
    public static readonly string DeviceModelProperty = "Device Model";
    public static readonly string DistanceProperty = "Distance";
    public static readonly string DurationProperty = "Duration";
    public static readonly string EmailProperty = "Email";
    public static readonly string ErrorProperty = "Error";
    public static readonly string ErrorVectorProperty = "ErrorVector";
    public static readonly string ErrorsProperty = "Errors";
    public static readonly string FailureReasonProperty = "Failure Reason";
    public static readonly string FileFormatProperty = "File Format";
    public static readonly string FirstSaveProperty = "First Save";
    public static readonly string FullscreenProperty = "Fullscreen";
    public static readonly string IsLayerProperty = "Is Layer";
    public static readonly string LibraryVersionProperty = "Library Version";
    public static readonly string MeasurementIdProperty = "Measurement ID";
    public static readonly string MeasurementTypeProperty = "Measurement Type";
    public static readonly string MeasurementWarningLevelProperty = "Measurement Warning Level";
    public static readonly string MeasurementWarningOccurancesProperty = "Measurement Warning Occurances";
    public static readonly string MeasurementWarningTypeProperty = "Measurement Warning Type";
    public static readonly string MenuTypeProperty = "Menu Type";
    public static readonly string ModeProperty = "Mode";
    public static readonly string ModuleIdProperty = "Module ID";
    public static readonly string ModuleNameProperty = "Module Name";
    public static readonly string OnBoardingChoiceProperty = "On Boarding Choice";
    public static readonly string NameProperty = "Name";
    public static readonly string NewFirmwareVersionNumberProperty = "New Firmware Version Number";
    public static readonly string OsProperty = "Operating System";
    /// <summary>
    /// Holds the same text as ConfigPathTypeProperty, so the key alone does not show which of the
    /// two fields produced it.
    /// </summary>
    public static readonly string PathTypeProperty = "Path Type";
    public static readonly string PointsProperty = "Points";
    public static readonly string PreviousFirmwareVersionNumberProperty = "Previous Firmware Version Number";
    public static readonly string QualityProperty = "Quality";
    public static readonly string ReasonProperty = "Reason";
    /// <summary>
    /// Holds the same text as CompassSensorRotation further down.
    /// </summary>
    public static readonly string RotationProperty = "Rotation";
    public static readonly string ShapeTypeProperty = "Shape Type";
    public static readonly string SquareUpLevelProperty = "Square Up Level";
    public static readonly string StatusProperty = "Status";
    public static readonly string ProgressProperty = "Progress";
    public static readonly string StickUsedProperty = "Stick Used";
    public static readonly string TipsProperty = "Tips";
    public static readonly string TotalArcPathsProperty = "Total Arc Paths";
    public static readonly string TotalCirclePathsProperty = "Total Circle Paths";
    public static readonly string TotalDot2DotPathsProperty = "Total Dot2Dot Paths";
    public static readonly string TotalNullPathsProperty = "Total Null Paths";
    public static readonly string TotalPathsProperty = "Total Paths";
    public static readonly string TotalTracePathsProperty = "Total Trace Paths";
    public static readonly string TotalWallPathsProperty = "Total Wall Paths";
    public static readonly string TotalPointsPathsProperty = "Total Points Paths";
    public static readonly string TotalWarningsProperty = "Total Warnings";
    /// <summary>
    /// Its text, Gimbal Detected, is not its field name, so code that matches recorded keys must
    /// use the text.
    /// </summary>
    public static readonly string GimbalFixDetected = "Gimbal Detected";
    public static readonly string VersionProperty = "Version";
    public static readonly string ViewProperty = "View";
    public static readonly string WarningTypeProperty = "Warning Type";
    /// <summary>
    /// The Config-prefixed fields from here on keep that prefix only in their names:
    /// ConfigFontSizeProperty holds plain Font Size, so a value alone does not show the group.
    /// </summary>
    public static readonly string ConfigProperty = "Config";
    public static readonly string ConfigFontSizeProperty = "Font Size";
    public static readonly string ConfigPaperSizeProperty = "Paper Size";
    public static readonly string ConfigPaperOrientationProperty = "Paper Orientation";
    public static readonly string ConfigScaleProperty = "Scale";
    public static readonly string ConfigScaleTypeProperty = "Scale Type";
    public static readonly string ConfigShowLogo = "Show Logo";
    public static readonly string ConfigCenterOnPageProperty = "Center On Page";
    public static readonly string ConfigShowEdgeDimensionsProperty = "Show Edge Dimensions";
    public static readonly string ConfigShowGridProperty = "Show Grid";
    /// <summary>
    /// The text, Show Layers on Separate Pages, is longer than the field name, so matching must use
    /// the text.
    /// </summary>
    public static readonly string ConfigShowLayerOnPageProperty = "Show Layers on Separate Pages";
    public static readonly string ConfigShowBackgroundProperty = "Show Background Image";
    public static readonly string ConfigShowPOIsExportDrawingPDFProperty = "Show POI Labels";
    public static readonly string ConfigShow3dDrawingProperty = "Show 3D Drawing";
    public static readonly string ConfigShowContoursProperty = "Show Contours";
    public static readonly string ConfigShowSurfaceMeshProperty = "Show Surface";
    public static readonly string ConfigShowCutFillReportProperty = "Show Cut Fill Report";
    public static readonly string ConfigShowAddedDepthProperty = "Show Added Depth Report";
    public static readonly string ConfigShowBlackWhiteProperty = "Show in Black / White";
    public static readonly string ConfigPathNumberProperty = "Path Number";
    public static readonly string ConfigPathTypeProperty = "Path Type";
    public static readonly string ConfigPointLabelProperty = "Point Label";
    public static readonly string ConfigPointTypeProperty = "Point Type";
    public static readonly string ConfigLayerNameProperty = "Layer Name";
    public static readonly string ConfigLayerNumberProperty = "Layer Number";
    public static readonly string ConfigColumnHeadingProperty = "Column Heading";
    public static readonly string ConfigAreaProperty = "Area";
    /// <summary>
    /// Holds the same text as ConfigCadIgnorePoints.
    /// </summary>
    public static readonly string ConfigIgnorePointsProperty = "Ignore Points";
    public static readonly string ConfigUseLocalNumberProperty = "Use Local Number Format";
    public static readonly string ConfigKeepScale = "Keep Scale";
    /// <summary>
    /// Holds the same text as ConfigCadViewType, so the two cannot be told apart by value.
    /// </summary>
    public static readonly string ConfigViewType = "View Type";
    public static readonly string ConfigFormat = "Format";
    public static readonly string ConfigSize = "Size";
    /// <summary>
    /// The Cad-named fields that follow share their key text with plainer names: File Type and View
    /// Type carry no Cad marker in the value.
    /// </summary>
    public static readonly string ConfigCadFileType = "File Type";
    public static readonly string ConfigCadViewType = "View Type";
    public static readonly string ConfigCadIgnorePoints = "Ignore Points";
    public static readonly string ConfigCadLabelPoints = "Labelled Points";
    /// <summary>
    /// These two lack the Config prefix that the neighbouring Cad fields have in their names.
    /// </summary>
    public static readonly string CadFloorplanWallFormat = "Wall Format";
    public static readonly string CadRoomColors = "Room Colours";
    public static readonly string TotalProperty = "Total";
    public static readonly string LevelProperty = "Level";
    public static readonly string ElevationProperty = "Elevation";
    public static readonly string SuccessProperty = "Success";
    public static readonly string Commands = "Commands";
    public static readonly string SourceName = "Source Name";
    public static readonly string SourceUrl = "Source Url";
    public static readonly string SavedAsCopy = "Saved as Copy";
    public static readonly string SavedFromPrompt = "Saved from Prompt";
    /// <summary>
    /// Holds the same text as the Action field below, so both map to one key.
    /// </summary>
    public static readonly string RotatePromptAction = "Action";
    /// <summary>
    /// The text is Opted Out, not a form of the field name.
    /// </summary>
    public static readonly string RotatePromptCheckbox = "Opted Out";
    public static readonly string MtuValue = "Mtu";
    public static readonly string ActiveModule = "Active Module";
    /// <summary>
    /// The ActiveDevice fields drop Active from their text, so each key begins with Device.
    /// </summary>
    public static readonly string ActiveDeviceID = "Device ID";
    public static readonly string ActiveDeviceName = "Device Name";
    public static readonly string ActiveDeviceMac = "Device Mac";
    public static readonly string ActiveDeviceSerial = "Device Serial";
    public static readonly string ActiveDeviceModelID = "Device ModelID";
    public static readonly string ActiveDeviceFirmware = "Device Firmware";
    public static readonly string RelativeTo = "Relative To";
    public static readonly string X = "X";
    public static readonly string Y = "Y";
    /// <summary>
    /// Tolerance, Units, Separator and ColumnCount hold text equal to their own names, except for
    /// the space in Column Count.
    /// </summary>
    public static readonly string Tolerance = "Tolerance";
    public static readonly string Units = "Units";
    public static readonly string Separator = "Separator";
    public static readonly string ColumnCount = "Column Count";
    public static readonly string Input = "Input";
    public static readonly string CreationType = "Creation Type";
    /// <summary>
    /// The text is upper-case FAB, unlike the title case used by most fields.
    /// </summary>
    public static readonly string ViaFab = "FAB";
    /// <summary>
    /// The seven CompassSensor fields after this one drop that prefix from their text, so Rotation
    /// and the sensor combinations appear on their own.
    /// </summary>
    public static readonly string CompassSensor = "Compass Sensor";
    public static readonly string CompassSensorIos = "IOS";
    public static readonly string CompassSensorGame = "Game";
    public static readonly string CompassSensorRotation = "Rotation";
    public static readonly string CompassSensorAccelMagnetic = "Accel + Magnetic";
    public static readonly string CompassSensorGravityMagneticGyro = "Gravity + Magnetic + Gyro";
    public static readonly string CompassSensorGravityMagnetic = "Gravity + Magnetic";
    public static readonly string CompassSensorAccelMagneticGyro = "Accel + Magnetic + Gyro";
    public static readonly string Action = "Action";
    /// <summary>
    /// The text puts a space inside M2 PRO, while UserEvents.M2PRORequiredDialogShown writes M2PRO
    /// joined.
    /// </summary>
    public static readonly string HasM2PRO = "Has M2 PRO";
    public static readonly string Colour = "Colour";
    /// <summary>
    /// The text is Plane, without the Type of the field name.
    /// </summary>
    public static readonly string PlaneType = "Plane";
    public static readonly string ValueProperty = "Value";
    public static readonly string GridProperty = "Grid";
    /// <summary>
    /// Method and Destination, like several fields above, have no Property suffix, so the suffix
    /// cannot be used to find every key in this class.
    /// </summary>
    public static readonly string Method = "Method";
    public static readonly string Destination = "Destination";
}
}
