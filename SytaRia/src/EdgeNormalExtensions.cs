/*
 * Checks and corrects wall normal orientation against a measurement winding direction. Each method
 * first rejects an unknown direction and, for edge lists, any non-wall edge. It then asks
 * EdgeConverter.GetSide for the side of each wall and passes that side to IsCorrectSide.
 * AreNormalsInward only reports the result, FlipOutwardNormals negates wrong normals in place, and
 * FlipWallNormalIfNeeded toggles the flip state of a single line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRia.Model;
using SytaRia.Model.Outputs;

internal static class EdgeNormalExtensions {
  public static bool AreNormalsInward(this List<Edge> walls, MeasurementDirection direction) {
    if (direction == MeasurementDirection.None) {
      throw new InvalidOperationException("Cannot check inward normals if the MeasurementDirection is unknown");
    }

    // The type check runs over the whole list before any side is examined, so one non-wall edge
    // throws and nothing is classified.
    if (walls.Any(a => a.Type != Edge.EdgeType.Wall)) {
      throw new InvalidOperationException("Can only check normals for Edges that are walls");
    }

    List<Edge> invalidEdges = new List<Edge>();
    foreach (Edge wall in walls) {
      EdgeConverter.EdgeSide t = EdgeConverter.GetSide(wall);

      if (!IsCorrectSide(t, direction)) {
        invalidEdges.Add(wall);
      }
    }

    // An empty wall list has no failing edges and returns true.
    return invalidEdges.Count == 0;
  }

  public static List<Edge> FlipOutwardNormals(this List<Edge> edges, MeasurementDirection direction) {
    if (direction == MeasurementDirection.None) {
      throw new InvalidOperationException("Cannot check inward normals if the MeasurementDirection is unknown");
    }

    if (edges.Any(a => a.Type != Edge.EdgeType.Wall)) {
      throw new InvalidOperationException("Can only check normals for Edges that are walls");
    }

    // Normals are changed on the caller's Edge objects, and the same list is returned, so the call
    // can be chained.
    foreach (Edge wall in edges) {
      EdgeConverter.EdgeSide t = EdgeConverter.GetSide(wall);

      if (!IsCorrectSide(t, direction)) {
        wall.EdgeNormal = -wall.EdgeNormal;
      }
    }

    return edges;
  }
  
  public static LinearFunction FlipWallNormalIfNeeded(this LinearFunction line, MeasurementDirection direction) {
    if (direction == MeasurementDirection.None) {
      throw new InvalidOperationException("Cannot check inward normals if the MeasurementDirection is unknown");
    }
    
    // A temporary wall edge is built from the line only to classify its side; the line itself is
    // what gets toggled and returned.
    EdgeConverter.EdgeSide t = EdgeConverter.GetSide(LineIntersections.ToEdge(line, Edge.EdgeType.Wall, null));

    if (!IsCorrectSide(t, direction)) {
      line.ToggleFlipped();
    }

    return line;
  }

  /// <summary>
  /// Only Left with AntiClockwise and Right with Clockwise count as correct; for example, Left with
  /// Clockwise, or any other side value, gives false.
  /// </summary>
  public static bool IsCorrectSide(EdgeConverter.EdgeSide t, MeasurementDirection direction) {
    if (t == EdgeConverter.EdgeSide.Left && direction == MeasurementDirection.AntiClockwise) {
      return true;
    }

    if (t == EdgeConverter.EdgeSide.Right && direction == MeasurementDirection.Clockwise) {
      return true;
    }

    return false;
  }
}
