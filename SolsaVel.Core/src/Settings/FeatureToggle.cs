/*
 * Holds fixed on/off switches as read-only static properties, each returning a literal, so other
 * code can branch on a named flag; nothing here reads configuration or keeps state, and a value
 * changes only when the source is edited and rebuilt.
 */
namespace SolsaVel.Core.Settings;

public static class FeatureToggle
{
    /// <summary>
    /// Expression-bodied getters with no setter, so callers cannot flip a flag at runtime.
    /// </summary>
    public static bool ShowDeveloperOptions => false;
    public static bool ShowSaturationDialogs => false;
    public static bool MonitorRSSI => false;
    public static bool CheckMTUOnConnection => false;
    public static bool CanSetZValues => false;
    public static bool LimitMSRDebugDataGeneration => true;
    public static bool ShowTurnOnMethodLearnMoreScreens => false;
    public static bool FloorPlanPrototypeSupported => false;
    public static bool InterpolateZToolEnabled => true;
    public static bool MeasurementFilterOptionsEnabled => false;
    public static bool FolderColorPickerEnabled => true;
    public static bool LdmSupportEnabled => false;
    /// <summary>
    /// These three prompt flags are separate properties, so each can be switched on without the
    /// others.
    /// </summary>
    public static bool PromptM1UsersForFirmareUpdate => false;
    public static bool PromptM2UsersForFirmareUpdate => false;
    public static bool PromptM2ProUsersForFirmareUpdate => false;
    public static bool CanReplayMeasurement => false;
    public static bool CameraTransitionsEnabled => true;
    public static bool Contours3DEnabled => true;
    public static bool ScaleGridsEnabled => true;
    public static bool ScaleMarkerEnabled => true;
    public static bool ChangeLayerColours => true;
    public static bool CanSkipTurnOnMethodVideo => false;
    public static bool CanExportP2PToPDF => true;
    public static bool DoShowCadImport => false;
    public static bool TakeMeasurementCanvasButtonsForOpenCloseVisible => true;
}
