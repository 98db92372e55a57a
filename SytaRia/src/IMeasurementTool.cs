/*
 * A resettable tool that accepts layers of segments, features and measurement layers.
 */
using SytaRia.Model;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools;

internal interface IMeasurementTool : ITool
{
    void Reset();

    void ApplyLayers(List<(List<Edge> segments, List<Edge> features, MeasurementLayer layer)> layers);
}
