/*
 * Classifies output nodes as terminus, simple intersect, complex intersect or divider.
 */
namespace SytaRia.Model.Outputs.Nodes;

public enum OutputNodeType
{
    None,
    Terminus,
    SimpleIntersect,
    ComplexIntersect,
    Divider
}
