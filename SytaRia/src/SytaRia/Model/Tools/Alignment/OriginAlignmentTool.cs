/*
 * Places a layer's edges around its origin anchor point: each edge is rotated about (0,0) by the
 * anchor's quaternion, then translated by the anchor's XY position. Edges are changed in place,
 * and ignoreEdges are returned unchanged.
 */
using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model.Core;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs;

namespace SytaRia.Model.Tools.Alignment;

public class OriginAlignmentTool : ToolBase, ITool
{
    public string Name => "Origin Alignment Tool";

    public int Priority => 900;

    /// <summary>
    /// Align the layer such that the origin is correctly located and rotated. The alignment
    /// uses the Position and Rotation from the origin <see cref="CorePoint"/>.
    /// </summary>
    public (List<Edge>, List<Edge>) Apply(
        List<Edge> edges, 
        List<Edge> ignoreEdges,
        MeasurementLayer? layer = null)
    {
        var origin = layer?.AnchorPoint;
        // With no layer, no anchor, or an anchor that is not of Origin type, both lists are
        // returned as given.
        if (origin == null || origin.Type != CorePoint.CorePointTypeEnum.Origin)
        {
            Diagnostics.LogDetailed("Skipping layer alignment as no valid origin has been provided");
            return (edges, ignoreEdges);
        }

        var position = origin.XYZ.ToVector2();
        var rotation = origin.Quat;
        Diagnostics.LogDetailed($"Aligning layer (Position: {position:0.00} Rotation: {origin.Normal.ToVector2():0.00})");

        // The yaw in degrees, normalized to 0–360, is only logged; the rotation itself uses the
        // quaternion.
        var angle = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(AngleExtensions.GetYaw(rotation), false));
        Diagnostics.LogDetailed($"Rotating layer by {angle} degrees...");

        foreach (var edge in edges)
        {
            // Rotating first keeps the pivot at the untranslated origin.
            EdgeConverter.RotateEdge(edge, Vector2.Zero, origin.Quat);
            EdgeConverter.TranslateEdge(edge, position.ToVector3());
        }

        return (edges, ignoreEdges);
    }
}
