/*
 * Selection contract for the floor plan view. It exposes the selected wall, room and label with a
 * HasSelection flag, and lets the selection be cycled, set by a canvas tap, or cleared. It also
 * reports the selected feature type as a nullable value.
 */
using System.Numerics;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib.Floorplan;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

public interface ISkiaTappableRenderer
{
    Wall CurrentSelection { get; }
    SytaRia.Model.Outputs.Room CurrentRoomSelection { get; }
    IRoomLabelController.LabelInformation CurrentLabelSelection { get; }
    bool HasSelection { get; }

    void IncrementSelection(bool forward);
    string GetSelectedTitle();
    string[] GetSelectedData();
    void OnDrawingTapped(SKPoint canvasPoint);
    FloorPlanFeatureType? GetSelectedType();
    void ClearSelection();
}
