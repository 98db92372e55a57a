// Stands in for Segment.Analytics.CSharp's Segment.Model namespace, which the app imports but takes nothing from.
namespace Segment.Model
{
    static class NamespaceMarker { }
}
