/*
 * Caches each point's projected screen position for one frame, so repeated projections reuse the
 * first result. The camera is not part of the key, so PrerenderSetup must clear the cache before a
 * frame with a moved camera.
 */
using System.Collections.Generic;
using System.Numerics;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.Utilities;
using BravaFen;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

public class ProjectionController: IProjectionController
{
    public int CurrentLayer { get; set;} = 0;
    
    #region Point Projection
    
    readonly Dictionary<long, Vector2> ProjectedPoints = new();

    public void PrerenderSetup()
    {
        ProjectedPoints.Clear();
        _totalSkipped = 0;
    }

    /// <summary>
    /// A null point returns Vector2.Zero without caching; a negative layerIndex means CurrentLayer.
    /// </summary>
    public Vector2 GetProjection(BravodexPoint point, SkiaCamera camera, bool groundPoint = false, int layerIndex = -1)
    {
        // We need to put the "Special cases" in here
        if(point == null )
            return Vector2.Zero;

        var useLayer = layerIndex < 0 ? CurrentLayer : layerIndex;
        long hash = GetHash(point, (uint) useLayer, groundPoint);
        if (ProjectedPoints.TryGetValue(hash, out Vector2 value))
        {
            _totalSkipped++;
            return value;
        }
        var ret = groundPoint ? point.ToGroundProjVector2(camera) : point.ToProjVector2(camera);
        ProjectedPoints.Add(hash, ret);
        return ret;
    }

    /// <summary>
    /// Packs the ID into bit 32 and up, the low 24 layer bits from bit 8, the low 12 type bits from
    /// bit 1, and the ground flag into bit 0. For example, ID 5, layer 2, type 3 with ground set
    /// gives 21474836480 + 512 + 6 + 1 = 21474836999.
    /// </summary>
    long GetHash(BravodexPoint point, uint layer, bool ground)
    {
        return (long)point.ID << 32 // 32 bits leftShifted
               | (layer & 0xFFFFFF) << 8 // 24 bits left shifted by 8
               | ((uint)((int) point.BravodexPointType & 0xFFF) << 1) // 12 bits, leftShifted 1
               | (ground ? 1u : 0u); // Last bit is the ground yes/no.
    }
    #endregion Point Projection
    
    int _totalSkipped = 0;
}
