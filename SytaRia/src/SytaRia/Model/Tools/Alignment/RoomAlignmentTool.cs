/*
 * Aligns a measurement layer to a matching wall edge in earlier layers. When the layer has an
 * anchor mode and edges, Apply asks FindAlignmentEdge for the preceding lead edge that points the
 * same way as the anchor normal and lies closest to the anchor. It builds a snap point at that
 * edge's midpoint, creates a new anchor from the layer's first entry and the found edge, stores
 * the anchor normal's 2D form as the layer's reference vector, and moves the layer onto the snap
 * point. If no edge matches, the resulting InvalidDataException becomes a Failed status. The edge
 * lists are returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using SytaRia.Model.Sortables;

namespace SytaRia.Model.Tools.Alignment
{
    public class RoomAlignmentTool : ToolBase, ITool
    {
        internal Dictionary<int, CorePoint> CorePointsById = new Dictionary<int, CorePoint>();

        #region ITool Interface

        public string Name { get { return "Room Alignment Tool"; } }
        public int Priority { get { return 900; } }

        public (List<Edge>, List<Edge>) Apply(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer layer = null)
        {
            var fId = "RoomAlignmentTool";
            Diagnostics.LogStarted(fId);
            if (layer == null)
                throw new ArgumentNullException("layer cannot be null here");
            // Without an anchor mode, or with no edges, the layer and its status are left as they
            // are.
            if (layer.AnchorMode != null&&edges.Count>0)
            {
                try
                {
                    var (alignEdge, snapPoint) = FindAlignmentEdge(edges, ignoreEdges, layer);
                    // An empty LayerEntries throws ArgumentOutOfRangeException here, which the
                    // catch below does not handle.
                    var refEdge = layer.LayerEntries[0];
                    Diagnostics.LogDetailed($"Getting new anchor from alignment edge {refEdge}");
                    Diagnostics.LogDetailed($"{refEdge.StartPoint?.XYZ:0.000} to {refEdge.EndPoint.XYZ:0.000}");
                    var newAnchor = AnchorBuilder.CreateAnchor(refEdge, alignEdge);

                    layer.AnchorPoint = newAnchor;

                    var referenceVector = VectorExtensions2.ToVector2(layer.AnchorPoint.Normal);

                    Diagnostics.LogDetailed($"Setting layer reference vector: {referenceVector:0.00}");

                    // The context is created on first use, and its vector is replaced on every
                    // run.
                    layer.LayerContext ??= new OptionalVectorHolder();
                    layer.LayerContext.Vector = referenceVector;
                    layer.AlignAnchorTo(snapPoint);
                    // The status is set only after AlignAnchorTo returns, so an exception before
                    // this point never marks the layer aligned.
                    layer.AlignmentStatus = MeasurementLayer.AlignmentStatusEnum.Aligned;
                    // For debugging only
                    float expectedAngleDeg = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(VectorExtensions2.SignedAngle2D(VectorExtensions2.ToVector2(snapPoint.Normal), VectorExtensions2.UnitX2D), false));
                    // These values are only logged. They compare the snap normal's angle from the
                    // X axis with that of the negated first lead edge normal, both in degrees
                    // 0-360; for example, 90° against 88° logs a 2° error.
                    float rotationAngleDeg = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(VectorExtensions2.SignedAngle2D(-VectorExtensions2.ToVector2(layer.LeadEdges[0].EdgeNormal), VectorExtensions2.UnitX2D), false));
                    float errDeg = MathF.Abs(expectedAngleDeg - rotationAngleDeg);
                    Diagnostics.LogDetailed($"Expected angle: {expectedAngleDeg:0.00}°");
                    Diagnostics.LogDetailed($"First edge angle: {rotationAngleDeg:0.00}°");
                    Diagnostics.LogDetailed($"Angle error: {errDeg:0.00}°");
                }
                catch (InvalidDataException)
                {
                    Diagnostics.LogDetailed("Failed to perform Room Alignment on this layer");
                    layer.AlignmentStatus = MeasurementLayer.AlignmentStatusEnum.Failed;
                }

            }
            Diagnostics.LogCompleted(fId);
            return (edges, ignoreEdges);
        }

        #endregion

        #region Tool-level functions

        internal static (Edge, CorePoint) FindAlignmentEdge(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer layer)
        {
            if (layer.AnchorMode == null)
                throw new ArgumentNullException("layer Anchor cannot be null here");
            // A non-null AnchorMode that is not an Anchor throws InvalidCastException.
            var anchor = (Anchor)layer.AnchorMode;
            var Layers = layer.GetPrecedingLayers();
            Edge? targetEdge = null;
            float smallestDistanceToAnchorPoint = float.MaxValue;
            foreach (MeasurementLayer potentialLayer in Layers) //we want edges that are placed prior to this layer
            {
                foreach (Edge edge in potentialLayer.LeadEdges)
                {
                    // A cosine above 0.99 keeps normals within about 8.1° of the anchor normal
                    // that point the same way; opposite normals give about -1 and are rejected.
                    if (VectorExtensions2.CosineSimilarity3D(anchor.Normal, edge.EdgeNormal) > 0.99f)
                    {
                        var dist = ComputeEdgeOffset(edge, anchor.XYZ);
                        // The comparison is strict, so on a tie the first edge found, in layer
                        // order and then lead-edge order, is kept.
                        if (dist < smallestDistanceToAnchorPoint)
                        {
                            targetEdge = edge;
                            smallestDistanceToAnchorPoint = dist;
                        }
                    }
                }
            }
            if (targetEdge == null)
            {
                throw new InvalidDataException("Did not find a matching edge");
            }
            else
            {
                Diagnostics.LogDetailed($"Target edge: {targetEdge.Id} {targetEdge.StartXyz:0.000} to {targetEdge.EndXyz:0.000} requested type {targetEdge.WallFeature}");
                var snapPoint = CreateAnchorPoint(targetEdge, anchor);
                return (targetEdge, snapPoint);
            }
        }
        internal static CorePoint CreateAnchorPoint(Edge edge, Anchor anchor)
        {
            // The Id of -1 and the normal copied from the matched edge mark this as a synthetic
            // anchor point.
            var snapPoint = new CorePoint(-1){ Normal = edge.EdgeNormal, Type = CorePoint.CorePointTypeEnum.Anchor };

            if (anchor.Position == Anchor.AnchorPosition.SnapToMidPointSurface)
            {
                snapPoint.XYZ = EdgeConverter.Centroid(edge);
            }
            else
            {
                throw new NotImplementedException($"Anchor position {anchor.Position} has not been implemented yet");
            }
            return snapPoint;
        }

        /// <summary>
        /// Get the distance between the given 3D point and the 3D line defined by the edge,
        /// extended by how far the point lies beyond the ends of the edge
        /// </summary>
        /// <param name="edge">Defines a 3D line</param>
        /// <param name="anchorPoint">3D Point</param>
        internal static float ComputeEdgeOffset(Edge edge, Vector3 anchorPoint)
        {
            var d1 = EdgeConverter.ShortestDistanceToP1(edge, anchorPoint);
            var midpoint = EdgeConverter.Centroid(edge);
            var distToMidpoint = (anchorPoint - midpoint).Length();
            // With d1 as the distance to the line, this Pythagoras step gives how far along the
            // line the point's foot lies from the midpoint. If rounding makes d1 exceed
            // distToMidpoint, the square root is NaN, the test below fails and d1 is returned
            // unchanged.
            var tooFarFromStart = MathF.Sqrt(distToMidpoint * distToMidpoint - d1 * d1);
            var halfEdgeLength = edge.Length3D() / 2;
            // Worked case: for an edge of length 4 and a point 3 off the line whose foot lies 5
            // from the midpoint, the overshoot is 5 - 2 = 3 and the result is 6. With the foot
            // only 1 from the midpoint, the result stays 3.
            if (tooFarFromStart > halfEdgeLength)
            {
                d1 += tooFarFromStart - halfEdgeLength;
            }
            return d1;
        }
        #endregion
    }
}
