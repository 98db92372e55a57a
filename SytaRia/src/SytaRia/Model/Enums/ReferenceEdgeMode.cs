/*
 * Reference edge choice: the first edge or the longest edge, otherwise Unknown.
 */
namespace SytaRia.Model.Enums;

public enum ReferenceEdgeMode
{
    Unknown,
    FirstEdge,
    LongestEdge
}
