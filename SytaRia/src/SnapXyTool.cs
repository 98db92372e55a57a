/*
 * Rotates a layer's edges about the origin by an angle derived from the first wall edge's normal,
 * then marks the layer as aligned so later runs leave it alone. Apply takes its reference only
 * from edges[0] and turns both the working and the ignored edge lists by the same quaternion, so
 * the two lists stay consistent with each other. When the normal already has a zero X or Y
 * component the rotation is skipped, but the layer is still marked aligned.
 */
using System;
using System.Collections.Generic;
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools;
using System.Numerics;

internal class SnapXyTool : ToolBase, ITool
{
    #region ITool implementation

    public string Name { get { return "SnapXY"; } }

    public int Priority { get { return 1250; } }

    public (List<Edge>, List<Edge>) Apply(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer layer = null)
    {
        // An empty list returns before the layer null check, so an empty list with a null layer
        // does not throw and leaves no status change.
        if(edges.Count==0) return (edges, ignoreEdges);

        var fId = "SnapXYTool";
        Diagnostics.LogStarted(fId);

        if (layer == null)
            throw new ArgumentNullException("layer");

        // A layer already marked aligned, by this tool or an earlier one, is returned unrotated.
        if (layer.AlignmentStatus == MeasurementLayer.AlignmentStatusEnum.Aligned)
        {
            Diagnostics.LogDetailed("Skipping SnapXY as layer has already been aligned");
            Diagnostics.LogCompleted(fId);
            return (edges, ignoreEdges);
        }

        //Get reference vector
        Vector2 referenceVector;
        // Only a wall first edge supplies a reference normal; any other edge type throws.
        if (edges[0].Type == Edge.EdgeType.Wall)
        {
            referenceVector = VectorExtensions2.ToVector2(edges[0].EdgeNormal);
        }
        else
        {
            throw new NotImplementedException();
        }


        // The comparison is exact, so (0, 1) skips rotation while (0.0001, 1) is still rotated.
        if (IsCriticallyAlignedVector(referenceVector))
        {
            Diagnostics.LogDetailed($"SnapXY reference normal is critically aligned: {referenceVector:0.000} - skipping alignment");
        }
        else
        {
            float vAngle1Deg = AngleExtensions.ToDegrees(VectorExtensions2.SignedAngle2D(referenceVector, Vector2.UnitY), false);
            float rotAngle = AngleExtensions.ToAcuteAngle(vAngle1Deg);
            Diagnostics.LogDetailed($"SnapXY rotation: {rotAngle:0.00}° vs {vAngle1Deg:0.00}°");

            Quaternion q12 = QuaternionExtensions.FromZAxisDegrees(rotAngle);

            Vector2 r0 = Vector2.Zero;

            foreach (var edge in edges)
            {
                EdgeConverter.RotateEdge(edge, r0, q12);
            }
            // Ignored edges are rotated too, so they keep their placement relative to the working
            // edges.
            foreach (var edge in ignoreEdges)
            {
                EdgeConverter.RotateEdge(edge, r0, q12);
            }
        }

        // This runs on both branches, so a skipped rotation still counts as aligned.
        layer.AlignmentStatus = MeasurementLayer.AlignmentStatusEnum.Aligned;
        Diagnostics.LogCompleted(fId);

        return (edges, ignoreEdges);
    }

    #endregion ITool implementation

    #region Tool-specific functions
    /// <summary>
    /// Calculate a reference vector for the reference edge - the normal of a wall if it is usable,
    /// otherwise the direction of the edge.
    /// </summary>
    /// <param name="edges"></param>
    /// <returns>A reference vector for the given edge</returns>
    internal static Vector2 getReferenceVector(List<Edge> edges, bool UseEdgeNormalIfAble)
    {
        Vector2 referenceVector = Vector2.Zero;
        var edge = GetReferenceEdge(edges, UseEdgeNormalIfAble);

        // A wall normal counts only if its squared length exceeds 0.0001, that is, a length above
        // 0.01. Otherwise the edge direction from StartXyz is used, then the direction from the
        // previous edge's end, and with neither the result stays Vector2.Zero.
        if (edge.Type==Edge.EdgeType.Wall && edge.EdgeNormal.LengthSquared() > 0.0001f)
        {
            referenceVector = VectorExtensions2.ToVector2(edge.EdgeNormal);
        }
        else if (edge.StartXyz != null)
        {
            referenceVector = VectorExtensions2.ToVector2(edge.EndXyz - (Vector3)edge.StartXyz);
        }
        else if (edge.Previous != null)
        {
            referenceVector = VectorExtensions2.ToVector2(edge.EndXyz - edge.Previous.EndXyz);
        }
        else
        {
            Diagnostics.LogDetailed("Unable to choose reference vector!");
        }
        return referenceVector;
    }

    internal static Edge GetReferenceEdge(List<Edge> edges, bool UseEdgeNormalIfAble)
    {
        // This returns the first edge, so an empty list throws ArgumentOutOfRangeException.
        return edges[0];
    }

    internal static bool IsCriticallyAlignedVector(Vector2 v2a)
    {
        return (v2a.X == 0f || v2a.Y == 0f);
    }
    #endregion
}
