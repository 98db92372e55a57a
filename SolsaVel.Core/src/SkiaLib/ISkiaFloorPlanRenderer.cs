/*
 * Declares two renderer contracts. The floor plan renderer takes floor plan change events and acts
 * on a given wall's orientation and feature type. It also edits room colour and labels, tracks a
 * replay index, and saves or restores its whole state as a FloorplanInformation bundle. The layer
 * renderer exposes only the new-layer step.
 */
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.SkiaLib;

public interface ISkiaFloorPlanRenderer
{
    public int ReplayIndex { get; set; }
    public void OnFloorPlanChanged(FloorPlanEventArgs e);
    public void CycleOrientation(Wall wall);
    public void SetFeatureType(Wall wall, FloorPlanFeatureType type);
    /// <summary>
    /// None of the room colour members take a room argument, so they act on the room the renderer
    /// itself holds as selected.
    /// </summary>
    public void SetRoomColour(SKColorF colour);
    public void RemoveRoomColour();
    public SKColorF? GetSelectedRoomColour();
    public SKColorF? GetSelectedDefaultRoomColour();
    public void EditLabel(IRoomLabelController.LabelInformation label, string text);
    public void DeleteLabel(IRoomLabelController.LabelInformation label);
    public FloorplanInformation SaveToBundle();
    public void RestoreFromBundle(FloorplanInformation bundle);
    public void ResetState();
}

/// <summary>
/// Kept separate from the floor plan renderer; a layer renderer needs only the NewLayerState step.
/// </summary>
public interface ISkiaLayerRenderer
{
    public NewLayerState NewLayerState { get; set; }
}
