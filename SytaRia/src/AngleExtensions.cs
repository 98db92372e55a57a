/*
 * Converts angles between radians and degrees, normalizes them, snaps or compares them against
 * steps and ranges, and extracts a yaw angle from a quaternion; Normalize180, ToAcuteAngle and
 * GetYawDegrees build on Normalize360 and ToDegrees.
 */
using System.Numerics;

internal static class AngleExtensions
{
    internal static float ToDegrees(this float angleRad, bool positive = false)
    {
        float val = (float)(angleRad * (180d / Math.PI));
        if (positive)
        {
            val = val.Normalize360();
        }
        return val;
    }

    internal static float ToRadians(this float angleDeg)
    {
        return (float)(angleDeg * (Math.PI / 180d));
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so negative angles get 360 added: -30 gives 330, and 370
    /// gives 10.
    /// </summary>
    internal static float Normalize360(this float angle)
    {
        return (angle < 0 ? 360 : 0) + (angle % 360);
    }

    /// <summary>
    /// Result lies in (-180, 180]: 270 becomes -90.
    /// </summary>
    internal static float Normalize180(this float angle)
    {
        angle = angle.Normalize360();
        if (angle > 180)
        {
            return angle - 360;
        }
        return angle;
    }

    /// <summary>
    /// Folds into [-90, 90] by mirroring: 120 becomes 60, -120 becomes -60.
    /// </summary>
    internal static float ToAcuteAngle(this float angle)
    {
        angle = angle.Normalize180();
        if (angle > 90)
        {
            return 180 - angle;
        }
        else if (angle < -90)
        {
            return -180 - angle;
        }
        return angle;
    }

    /// <summary>
    /// Returns the first multiple of iterator from 0 to 360 that lies closer than threshold: 44
    /// with threshold 2 and iterator 45 gives 45; no match gives null.
    /// </summary>
    internal static float? FindMatchingStep(this float angle, float threshold, float iterator)
    {
        for (float i = 0; i <= 360; i += iterator)
        {
            if (MathF.Abs(angle - i) < threshold)
            {
                return i;
            }
        }
        return null;
    }

    internal static int DivideRounded(this float x, float iterator)
    {
        return (int)Math.Round(x / iterator, 0, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Open interval around otherAngle with no wrap at 0/360: 44 is within 2 of 45, 43 is not.
    /// </summary>
    internal static bool IsWithin(this float angle, float otherAngle, float thresholdAbsolute)
    {
        float thresholdHigh = otherAngle - thresholdAbsolute;
        float thresholdLow = otherAngle + thresholdAbsolute;
        return angle > thresholdHigh && angle < thresholdLow; 
    }

    internal static float GetYaw(this Quaternion rotation)
    {
        Quaternion q = QuaternionExtensions.Normalized(rotation);
        double q0 = (double)q[0];
        double q1 = (double)q[1];
        double q2 = (double)q[2];
        double q3 = (double)q[3];

        return (float)Math.Atan2(2 * (q3 * q2 + q0 * q1), 1 - 2 * (q1 * q1 + q2 * q2));
    }

    internal static float GetYawDegrees(this Quaternion rotation)
    {
        return GetYaw(rotation).ToDegrees(false);
    }
}
