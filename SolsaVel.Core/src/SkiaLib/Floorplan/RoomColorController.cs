/*
 * Keeps a colour per room index and turns each entry into a translucent fill, with the alpha
 * chosen by three callbacks supplied at construction. SaveToBundle writes the map into a
 * FloorplanInformation as ARGB hex strings, and RestoreFromBundle clears the map and parses them
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan
{
    /// <summary>
    /// Each callback may be null, in which case it counts as false.
    /// </summary>
    public class RoomColorController(
        Func<int, bool> dimRoomColor,
        Func<int, bool> brightenRoomColor,
        Func<Wall, bool> detailIsSelected) : IRoomColorController
    {
        private readonly Dictionary<int, SKColorF> _roomColours = new Dictionary<int, SKColorF>();
        
        public ReadOnlyDictionary<int, SKColorF> RoomColours => _roomColours.AsReadOnly();
        public void ResetState()
        {
            _roomColours?.Clear();
        }

        public void RestoreFromBundle(FloorplanInformation bundle)
        {
            // Clearing first means a null bundle, or one without colours, leaves the map empty.
            ClearColours();
            foreach (var kvp in bundle?.RoomColours ?? new())
                SetRoomColour(kvp.Key, SKColor.Parse(kvp.Value));
        }

        public void SaveToBundle(FloorplanInformation bundle)
        {
            if (bundle == null)
                return;
            
            // Only red, green and blue are written, so any stored alpha is not saved. A null
            // RoomColours on the bundle means nothing is written.
            bundle.RoomColours?.ReplaceWith(RoomColours?.ToDictionary(x => x.Key, 
                x => new Color(x.Value.Red, x.Value.Green, x.Value.Blue).ToArgbHex()) ?? new Dictionary<int, string>());
        }

        public void ClearColours() => _roomColours.Clear();
        
        public void SetRoomColour(int roomIndex, SKColorF colour)
        {
            // Negative indices are ignored. An existing entry for the same index is overwritten.
            if (roomIndex <= -1)
                return;
            
            _roomColours[roomIndex] = colour;
        }

        public void RemoveRoomColour(int roomIndex)
        {
            if (roomIndex <= -1 || !_roomColours.ContainsKey(roomIndex))
                return;
            
            _roomColours.Remove(roomIndex);
        }

        public SKColorF GetRoomColour(int roomIndex, Wall wallDetail = null)
        {
            // Rooms without a stored colour draw transparent.
            if (!_roomColours.TryGetValue(roomIndex, out SKColorF colour))
                return SKColors.Transparent;
            
            float alpha = .5f;
            if (dimRoomColor?.Invoke(roomIndex) ?? false)
                alpha = .25f;
            // This check runs after the dim check, so brightening wins. For example, with dim and
            // brighten both true the alpha ends at .75 rather than .25.
            if ((brightenRoomColor?.Invoke(roomIndex) ?? false) || detailIsSelected?.Invoke(wallDetail) == true)
                alpha = .75f;

            // The stored colour's own alpha is replaced, never combined.
            return colour.WithAlpha(alpha);
        }
    }
}
