/*
 * Declares creating an Edge from points, with optional indices and feature type.
 */
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;

internal interface IEdgeFactory
{
    Edge CreateEdge(List<Point> points, int? index = null, int startIndex = -1, int endIndex = -1, FeatureType featureType = FeatureType.Wall);
}
