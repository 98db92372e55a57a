/*
 * Shared contract for the door, window and stairs renderers. It covers setup before drawing, which
 * passes in the theme, camera, colour controller, current wall and room selection and a
 * room-to-index map. It also covers moving per-feature state into and out of a
 * FloorplanInformation bundle for a given plan.
 */
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using System.Collections.Generic;
using SytaRia.Model.Outputs.Walls;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Services.Models.FileService;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public interface IFloorDetailRenderer
{
    /// <summary>
    /// An implementation holds these inputs for the draw calls that follow, so it must be called
    /// before rendering.
    /// </summary>
    public void PrerenderSetup(SkiaTheme theme, SkiaCamera camera, IRoomColorController colorController, Wall selectedElement, SytaRia.Model.Outputs.Room selectedRoom, Dictionary<SytaRia.Model.Outputs.Room, int> roomToIndexDict, bool hasSelection);

    public void RestoreFromBundle(FloorplanInformation data, FloorPlan plan);
    public void SaveToBundle(FloorplanInformation data, FloorPlan plan);
}
