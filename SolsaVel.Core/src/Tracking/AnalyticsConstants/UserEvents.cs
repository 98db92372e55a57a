/*
 * Adds the UserEvents nested class to the partial AnalyticsConstants class: static readonly
 * event-name strings for measuring, files, folders, layers, help menus, logos, cut and fill,
 * layout CSV and CAD import, compass lock and area calculation. The fields hold text only and do
 * nothing. In many of them the text reorders or rewords the field name, so matching recorded names
 * must use the text, not the identifier. The notes below point out those that differ most.
 */
namespace SolsaVel.Core;

public static partial class AnalyticsConstants {

/// <summary>
/// Nested inside AnalyticsConstants, so callers write AnalyticsConstants.UserEvents followed by the
/// field name; being static, it cannot be instantiated.
/// </summary>
public static class UserEvents
{
    public static readonly string AddedLayerEvent = "Added Layer";
    public static readonly string AppliedEditLabelEvent = "Applied Edit Label";
    public static readonly string AutoIgnoredStepsEvent = "Auto Ignored Steps";
    /// <summary>
    /// Cancelled and failed measurements have separate texts, distinct from EndedMeasurementEvent
    /// further down.
    /// </summary>
    public static readonly string CancelledMeasurementEvent = "Cancelled Measurement";
    public static readonly string FailedMeasurementEvent = "Failed Measurement";
    public static readonly string ChangedMeasurementViewEvent = "Changed Measurement View";
    public static readonly string ChangedModuleBootMethodEvent = "Changed Module Boot Method";
    public static readonly string LearnMoreModuleBootMethodEvent = "Learn More Module Boot Method";
    public static readonly string ChangedStartingPointEvent = "Changed Starting Point";
    public static readonly string ClosedShapeEvent = "Closed Shape";
    public static readonly string OpenShapeEvent = "Open Shape";
    /// <summary>
    /// This and the five fields after it, through FloorPlan, hold short texts such as Angle, API
    /// and Layer with no verb.
    /// </summary>
    public static readonly string PointToPointEvent = "Point to Point";
    public static readonly string AngleEvent = "Angle";
    public static readonly string APIEvent = "API";
    public static readonly string LayerEvent = "Layer";
    public static readonly string TargetEvent = "Target";
    public static readonly string FloorPlan = "Floor Plan";
    /// <summary>
    /// The sub-action follows a spaced hyphen after Floor Plan, the same form the Start - Finish
    /// names use.
    /// </summary>
    public static readonly string FloorPlanAddRoom = "Floor Plan - Add Room";
    public static readonly string CollapsedCanvasEvent = "Collapsed Canvas";
    public static readonly string CreatedAccountEvent = "Created Account";
    /// <summary>
    /// DeletedFileEvent and DeletedLayerEvent use the past tense, like most names in this class.
    /// </summary>
    public static readonly string DeletedFileEvent = "Deleted File";
    public static readonly string DeletedLayerEvent = "Deleted Layer";
    public static readonly string DeregisteredModuleEvent = "Deregistered Module";
    public static readonly string EndedMeasurementEvent = "Ended Measurement";
    public static readonly string ExpandedCanvasEvent = "Expanded Canvas";
    public static readonly string ExpandedImprovementSuggestionEvent = "Expanded Improvement Suggestion";
    public static readonly string ExportedFileEvent = "Exported File";
    public static readonly string ExportedLayerEvent = "Exported Layer";
    public static readonly string ExtrapolatedCornerEvent = "Extrapolated Corner";
    /// <summary>
    /// The text is Saved File, the reverse of the word order in the field name.
    /// </summary>
    public static readonly string FileSavedEvent = "Saved File";
    public static readonly string HidImprovementSuggestionsEvent = "Hid Improvement Suggestions";
    public static readonly string HidLayerEvent = "Hid Layer";
    public static readonly string IgnoredStepEvent = "Ignored Step";
    public static readonly string LoggedInEvent = "Logged In";
    public static readonly string LoggedOutEvent = "Logged Out";
    public static readonly string MeasurementWarningEvent = "Measurement Warning";
    /// <summary>
    /// OnboardingContextEvent and SettingsContextEvent hold just Onboarding and Settings; the word
    /// Context is only in their names.
    /// </summary>
    public static readonly string OnboardingContextEvent = "Onboarding";
    public static readonly string OpenedAboutMenuEvent = "Opened About Menu";
    public static readonly string OpenedAccountAndDeviceManagementMenuEvent = "Opened Account And Device Management Menu";
    public static readonly string OpenedCrossSectionEvent = "Opened Cross Section";
    public static readonly string OpenedDisplayMenuOptionsEvent = "Opened Display Menu Options";
    public static readonly string OpenedEditLabelEvent = "Opened Edit Label";
    /// <summary>
    /// The text is Opened File Export, with the words in a different order from the field name.
    /// </summary>
    public static readonly string OpenedExportFileEvent = "Opened File Export";
    public static readonly string OpenedUserGuide = "Opened User Guide";
    public static readonly string OpenedFaqEvent = "Opened FAQ";
    public static readonly string OpenedFileEvent = "Opened File";
    public static readonly string OpenedFolderEvent = "Opened Folder";
    public static readonly string OpenedGeneralHelpMenuEvent = "Opened General Help Menu";
    public static readonly string OpenedGetHelpFromBravodexEvent = "Opened Get Help From Bravodex";
    public static readonly string OpenedHelpTutorialEvent = "Opened Help Tutorial";
    public static readonly string OpenedImprovementSuggestionsEvent = "Opened Improvement Suggestions";
    public static readonly string OpenedLayersGuideEvent = "Opened Layers Guide";
    public static readonly string OpenedMeasuringOptionsMenuEvent = "Opened Measuring Options Menu";
    public static readonly string OpenedMeasuringUnitsMenuEvent = "Opened Measuring Units Menu";
    public static readonly string OpenedMenuHelpEvent = "Opened Menu Help";
    public static readonly string OpenedPathEditorEvent = "Opened Path Editor";
    public static readonly string OpenedPathsGuideEvent = "Opened Paths Guide";
    public static readonly string OpenedScreenGuideEvent = "Opened Screen Guide";
    public static readonly string OpenedSettingsEvent = "Opened Settings";
    public static readonly string OpenedSupportRequestFormEvent = "Opened Support Request Form";
    public static readonly string OpenedTellAFriendEvent = "Opened Tell A Friend";
    public static readonly string OpenedUpMeasurementEvent = "Opened Up Measurement";
    public static readonly string RegisteredModuleEvent = "Registered Module";
    public static readonly string RenamedFileEvent = "Renamed File";
    public static readonly string RenamedFolderEvent = "Renamed Folder";
    public static readonly string RenamedLayerEvent = "Renamed Layer";
    public static readonly string ResetMeasurementEvent = "Reset Measurement";
    /// <summary>
    /// The text says Applied, not Added, and ends with Tool; RemovedInterpolationZEvent below
    /// matches its own name more closely.
    /// </summary>
    public static readonly string AddedInterpolationZEvent = "Applied InterpolationZ Tool";
    public static readonly string RemovedInterpolationZEvent = "Removed InterpolationZ Tool";
    public static readonly string SelectedMeasurmentTypeEvent = "Selected Measurement Type";
    public static readonly string SettingsContextEvent = "Settings";
    public static readonly string SplitPathEvent = "Split Path";
    public static readonly string SquaredUpMeasurementEvent = "Squared Up Measurement";
    public static readonly string StartedMeasurementEvent = "Started Measurement";
    public static readonly string SubmittedSupportRequestEvent = "Submitted Support Request";
    public static readonly string UpdatedFirmwareEvent = "Updated Firmware";
    /// <summary>
    /// The text is Recovered Firmware, in the past tense, unlike the field name.
    /// </summary>
    public static readonly string RecoverFirmwareEvent = "Recovered Firmware";
    public static readonly string ViewedCrossSectionEvent = "Viewed Cross Section";
    public static readonly string ViewedFilesEvent = "Viewed Files";
    public static readonly string ViewedLayersEvent = "Viewed Layers";
    public static readonly string ViewedLayersCalculatorEvent = "Viewed Layers Calculator";
    public static readonly string LikedWarningHelpTipEvent = "Liked Warning Help Tip";
    public static readonly string DislikedWarningHelpTipEvent = "Disliked Warning Help Tip";
    /// <summary>
    /// Its text adds Set to the On Boarding Choice key in Properties, so the event and the property
    /// key are different strings.
    /// </summary>
    public static readonly string OnBoardingChoiceEvent = "On Boarding Choice Set";
    /// <summary>
    /// These three use a spaced hyphen in Start - Finish, while the field names join the words.
    /// </summary>
    public static readonly string OpenedStartFinishDialog = "Opened Start - Finish Error Dialog";
    public static readonly string ClosedStartFinishDialog = "Closed Start - Finish Error Dialog";
    public static readonly string OpenedStartFinishLearnMore = "Opened Start - Finish Learn More";
    public static readonly string OpenedLogoEdit = "Opened Logo Edit";
    public static readonly string SavedNewLogo = "Saved New Logo";
    public static readonly string CancelledLogoEdit = "Cancelled Logo Edit";
    /// <summary>
    /// Five picked-logo outcomes follow: Success, Cancelled, Unsupported, Permission Denied and
    /// Failed, each with its own text.
    /// </summary>
    public static readonly string PickedLogoSuccess = "Picked Logo Success";
    public static readonly string PickedLogoCancel = "Picked Logo Cancelled";
    public static readonly string PickedLogoUnsupported = "Picked Logo Unsupported";
    public static readonly string PickedLogoPermissionDenied = "Picked Logo Permission Denied";
    public static readonly string PickedLogoFailed = "Picked Logo Failed";
    /// <summary>
    /// The texts for custom levels say Entered, and the three reset names below say Reset, not Set
    /// as the field names do.
    /// </summary>
    public static readonly string SetCutLevelViaDialog = "Entered Custom Cut/Fill Level";
    public static readonly string SetDepthViaDialog = "Entered Custom Depth Level";
    public static readonly string SetCutToZero = "Reset Cut Value";
    public static readonly string SetFillToZero = "Reset Fill Value";
    public static readonly string SetNetToZero = "Reset Net Value";
    public static readonly string OpenedCutAndFillView = "Opened Cut/Fill";
    /// <summary>
    /// The text is Opened Add Depth; the word Add appears only in the text.
    /// </summary>
    public static readonly string OpenedDepthView = "Opened Add Depth";
    /// <summary>
    /// These four names add Failed to the end of an open or view-change text.
    /// </summary>
    public static readonly string ChangedMeasurementViewEventFailed = "Changed Measurement View Failed";
    public static readonly string OpenCutAndFilLViewFailed = "Opened Cut/Fill Failed";
    public static readonly string OpenedDepthViewFailed = "Opened Add Depth Failed";
    public static readonly string OpenedStockpileViewFailed = "Opened Stockpile Failed";
    /// <summary>
    /// From here through LayoutCSVPreviewed, several texts differ from their names: LoadLayoutCSV
    /// is Selected Saved Set Out File, ImportLayoutCSV is Selected CSV Import and CreateLayoutCSV
    /// is Selected Manual Entry.
    /// </summary>
    public static readonly string LayoutModeSelected = "Selected Layout Mode";
    public static readonly string RenamedLayoutCSV = "Renamed Layout CSV";
    public static readonly string DeletedLayoutCSV = "Deleted Layout CSV";
    /// <summary>
    /// DuplicateLayoutCSV and ExportLayoutCSV keep present-tense verbs in their text, unlike the
    /// past tense of RenamedLayoutCSV and DeletedLayoutCSV.
    /// </summary>
    public static readonly string DuplicateLayoutCSV = "Duplicate Layout CSV";
    public static readonly string ExportLayoutCSV = "Export Layout CSV";
    public static readonly string LoadLayoutCSV = "Selected Saved Set Out File";
    public static readonly string ImportLayoutCSV = "Selected CSV Import";
    public static readonly string LayoutCSVImported = "Imported CSV";
    public static readonly string ConfirmedCSVDataFormat = "Confirmed CSV Data Format";
    /// <summary>
    /// The CSV and Cad error names run in parallel, and the Cad ones write Cad in mixed case.
    /// </summary>
    public static readonly string LayoutCSVErrorFileType = "Layout CSV Error - File Type";
    public static readonly string ConfirmedCadDataFormat = "Confirmed Cad Data Format";
    public static readonly string LayoutCadErrorFileType = "Layout Cad Error - File Type";
    public static readonly string CreateLayoutCSV = "Selected Manual Entry";
    /// <summary>
    /// The text says Manual Point, a word not in the field names PointAdded, PointEdited and
    /// PointDeleted.
    /// </summary>
    public static readonly string PointAdded = "Added Manual Point";
    public static readonly string PointEdited = "Edited Manual Point";
    public static readonly string PointDeleted = "Deleted Manual Point";
    /// <summary>
    /// Its text is the Relative To key from Properties plus Changed, and ToleranceChanged below
    /// follows the same pattern.
    /// </summary>
    public static readonly string RelativeToChanged = "Relative To Changed";
    public static readonly string CSVUnitSelectionChanged = "CSV Unit Selection Changed";
    public static readonly string CadUnitSelectionChanged = "Cad Unit Selection Changed";
    public static readonly string SeparatorSelectionChanged = "Separator Selection Changed";
    public static readonly string AppUnitSelectionChanged = "App Unit Selection Changed";
    public static readonly string ToleranceChanged = "Tolerance Changed";
    public static readonly string LayoutCSVErrorValueInvalid = "Layout CSV Error Value Invalid";
    public static readonly string LayoutCSVErrorGeneral = "Layout CSV Error General";
    public static readonly string LayoutCadErrorGeneral = "Layout Cad Error General";
    public static readonly string LayoutCSVErrorColumns = "Layout CSV Error Columns";
    public static readonly string LayoutCSVPreviewed = "Layout CSV Previewed";
    /// <summary>
    /// Three compass names follow; the unsupported case keeps its reason in brackets inside the
    /// text.
    /// </summary>
    public static readonly string CompassUnlock = "Unlocked Compass";
    public static readonly string CompassLock = "Locked Compass";
    public static readonly string CompassLockUnsupported = "Locked Compass (Unsupported)";
    /// <summary>
    /// The text writes M2PRO joined, while the Has M2 PRO property key in Properties spaces it.
    /// </summary>
    public static readonly string M2PRORequiredDialogShown = "M2PRO Required Dialog Shown";
    public static readonly string ViewedExampleFile = "Viewed Example File";
    /// <summary>
    /// The folder texts say Project Folder, though the field names say only Folder.
    /// </summary>
    public static readonly string CreatedFolderEvent = "Created Project Folder";
    public static readonly string FolderColourChangeEvent = "Changed Project Folder Colour";
    public static readonly string LayerColourChangeEvent = "Changed Layer Colour";
    /// <summary>
    /// Both volume reference plane texts name the plane in full; they differ in verb and in the
    /// trailing Dialog.
    /// </summary>
    public static readonly string VolumeReferencePlaneChangeEvent = "Changed Volume Reference Plane";
    public static readonly string VolumeReferencePlaneInformationEvent = "Opened Volume Reference Plane Dialog";
    public static readonly string ContourViewChangeEvent = "Changed Contour View";
    public static readonly string TracePathElevationChangeEvent = "Changed Trace Path Elevation";
    public static readonly string GridChangeEvent = "Changed Grid Setting";
    /// <summary>
    /// Two area calculator names: one for the calculator itself and one with Dialog appended.
    /// </summary>
    public static readonly string OpenedAreaCalculator = "Opened Area Calculator";
    public static readonly string OpenedAreaCalculatorDialog = "Opened Area Calculator Dialog";
    /// <summary>
    /// The last field; its text, Moved Layer, equals its name split into two words.
    /// </summary>
    public static readonly string MovedLayer = "Moved Layer";
}
}
