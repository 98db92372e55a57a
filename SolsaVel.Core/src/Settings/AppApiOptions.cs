/*
 * Global mutable static app API flags, and the nullable entries stay null until assigned.
 */
using static BravaFen.BravodexPath;

namespace SolsaVel.Core.Settings
{
    public static class AppApiOptions
    {
        public static bool IsAppApiMode = false;
        public static bool? AppApiAutoIgnore = null;
        public static BravodexPathType? AppApiInitialPathType = null;
    }
}
