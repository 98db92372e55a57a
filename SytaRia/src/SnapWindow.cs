/*
 * Snaps angles in degrees to fixed directions: a SnapWindow replaces an angle strictly inside its
 * center ± half width with that center, and the factory builds window sets spaced 90° or 45° from
 * 0 to 360. SnapToWindows adds 360 to negative angles until they are non-negative, then runs the
 * angle through the windows in list order.
 */
using System.Numerics;

class SnapWindow
{
    public readonly float HalfWidth;
    public readonly float Center;
    public readonly float Lower;
    public readonly float Upper;
    public SnapWindow(float angle, float bias)
    {
        HalfWidth = bias;
        Center = angle;
        Lower = angle - bias;
        Upper = angle + bias;
    }

    /// <summary>
    /// Snaps a given angle to the window, or returns the angle
    /// if no snap is needed
    /// </summary>
    /// <param name="angle">The angle to snap</param>
    /// <returns>The snapped angle</returns>
    public float Snap(float angle)
    {
        // Bounds are exclusive: with center 90 and bias 5, 85 stays 85 while 85.1 becomes 90.
        if (angle > Lower && angle < Upper)
        {
            return Center;
        }
        return angle;
    }

    public override string ToString()
    {
        return $"(SnapWindow: {Center}° ± {HalfWidth}°)";
    }
}

static class SnapWindowFactory
{
    public static List<SnapWindow> CreateCardinalSnapWindows(float bias)
    {
        // Both 0 and 360 get a window, so with bias 5 an angle of 359 snaps to 360 rather than 0.
        return new List<SnapWindow>(5){
            new(0, bias),
            new(90, bias),
            new(180, bias),
            new(270, bias),
            new(360, bias),
        };
    }

    public static List<SnapWindow> CreateOctantSnapWindows(float bias)
    {
        return new List<SnapWindow>(9){
            new(0, bias),
            new(45, bias),
            new(90, bias),
            new(135, bias),
            new(180, bias),
            new(225, bias),
            new(270, bias),
            new(315, bias),
            new(360, bias),
        };
    }

    public static float SnapToWindows(this List<SnapWindow> snapWindows, float angle)
    {
        while (angle < 0)
        {
            angle += 360f;
        }
        foreach (SnapWindow window in snapWindows)
        {
            angle = window.Snap(angle);
        }
        return angle;
    }

    public static float WrapAngleDifference(this float angle, float direction)
    {
        while (angle < 0)
        {
            angle += 360f;
        }

        float result = angle - direction;

        // Only results at or below -360 are raised, so -400 becomes -40 while positive results
        // stay unchanged.
        while (result <= -360)
        {
            result += 360;
        }

        return result;
    }
}
