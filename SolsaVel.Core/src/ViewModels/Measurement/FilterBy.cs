/*
 * Flags, so filters combine; for example HasLayers | HasWallPath is 1 | 4 = 5.
 */
using System;

namespace SolsaVel.Core.ViewModels.Measurement;

[Flags]
public enum FilterBy
{
    None = 0,
    HasLayers = 1 << 0,
    HasBackgroundImage = 1 << 1,
    HasWallPath = 1 << 2,
    HasPointPath = 1 << 3,
    HasFloorplan = 1 << 4,
}
