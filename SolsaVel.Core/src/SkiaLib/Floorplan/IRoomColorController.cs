/*
 * Stores room colours keyed by integer room index, with set, remove and lookup per index, saving
 * to and restoring from a bundle, and a full reset.
 */
using System.Collections.ObjectModel;
using SkiaSharp;
using SolsaVel.Core.Services.Models.FileService;
using SytaRia.Model.Outputs.Walls;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public interface IRoomColorController
{
    /// <summary>
    /// Read-only view of the index-to-colour map; this interface changes it only through
    /// SetRoomColour and RemoveRoomColour.
    /// </summary>
    public ReadOnlyDictionary<int,SKColorF> RoomColours { get; }
    
    public void SaveToBundle(FloorplanInformation bundle);
    public void RestoreFromBundle(FloorplanInformation bundle);
    public void SetRoomColour(int roomIndex, SKColorF colour);
    public void RemoveRoomColour(int roomIndex);
    public SKColorF GetRoomColour(int roomIndex, Wall wallDetail = null);
    public void ResetState();
}
