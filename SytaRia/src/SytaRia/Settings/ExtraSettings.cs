/*
 * Holds the running assembly's version and two process-wide wall overlap thresholds that any code
 * can read or overwrite at runtime, without validation or locking.
 */
using System;

namespace SytaRia.Settings
{
    /// <summary>
    /// Reports the version of the assembly that defines SytaRia.
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// System.Version is fully qualified because this enclosing class is also named Version;
        /// the value is read from assembly metadata on every access.
        /// </summary>
        public static System.Version Current => typeof(SytaRia).Assembly.GetName().Version;
    }

    public static class WallPathSettings
    {
        static float wallOverlapAngularRangeDegrees = 5.0f;
        static float wallOverlapDistanceThreshold = 0.05f;

        public static float WallOverlapAngularRangeDegrees { get => wallOverlapAngularRangeDegrees; set => wallOverlapAngularRangeDegrees = value; }
        public static float WallOverlapDistanceThreshold { get => wallOverlapDistanceThreshold; set => wallOverlapDistanceThreshold = value; }
    }
}
