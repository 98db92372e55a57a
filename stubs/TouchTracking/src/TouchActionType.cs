// Stands in for the TouchTracking package: the touch action kinds that SkiaScene's gesture events carry.
namespace TouchTracking
{
    public enum TouchActionType
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }
}
