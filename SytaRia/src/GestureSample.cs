/*
 * Holds a gesture and an optional distance, both fixed at construction, and formats them for
 * display.
 */
using SytaRia.Model.Enums;

internal class GestureSample
{
    private readonly GestureType gesture;
    private readonly float? distance;

    public GestureSample(GestureType gesture, float? distance)
    {
        this.gesture = gesture;
        this.distance = distance;
    }

    public GestureType Gesture
    {
        get => gesture;
        private init => gesture = value;
    }

    public float? Distance
    {
        get => distance;
        private init => distance = value;
    }

    /// <summary>
    /// A null Distance formats as empty text, so the result then reads "Gesture (m)".
    /// </summary>
    public override string ToString()
    {
        return $"{Gesture} ({Distance:0.00}m)";
    }
}
