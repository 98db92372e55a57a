/*
 * Builds one wall edge from a non-empty run of pause points. The wall is placed at the 2D centroid
 * of their XY positions at Z = 0 and oriented by their mean normal, then its neighbour ids and
 * feature type are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;

internal class WallFactory : IEdgeFactory
{
	public Edge CreateEdge(List<Point> pausePoints, int? id = null, int previousEdgeId = -1, int nextEdgeId = -1, FeatureType featureType = FeatureType.Wall)
	{
		// A null id draws the next id from EdgeConverter.
		var newId = id ?? EdgeConverter.NextEdgeId();

		ArgumentNullException.ThrowIfNull(pausePoints, nameof(pausePoints));
		if (pausePoints.Count == 0)
			throw new ArgumentException("Cannot create a wall from no points", nameof(pausePoints));

		Vector3 wallCentre = VectorExtensions2.ToVector3(VectorExtensions2.Centroid2D(pausePoints.Select(rp => VectorExtensions2.ToVector2(rp.XYZ))), 0f);
		Vector3 averageNormals = AverageNormalOf(pausePoints);

		Edge newEdge = EdgeConverter.CreateEdgeBoilerplates(newId, wallCentre, averageNormals);
		newEdge.SourcePoints = pausePoints;
		newEdge.startCoreId = previousEdgeId;
		newEdge.endCoreId = nextEdgeId;
		newEdge.WallFeature = featureType;

		return newEdge;
	}

	/// <summary>
	/// Unnormalized mean; an empty list divides by zero and gives NaN components, which CreateEdge
	/// avoids by rejecting empty input.
	/// </summary>
	public static Vector3 AverageNormalOf(List<Point> pausePoints)
	{
		Vector3 averageNormals = Vector3.Zero;
		foreach (Point p in pausePoints)
		{
			averageNormals += p.Normal;
		}
		return averageNormals / pausePoints.Count;
	}
}
