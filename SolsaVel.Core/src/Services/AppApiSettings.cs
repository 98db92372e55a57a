/*
 * Holds optional app settings, each nullable or a string, including a projection mode.
 */
using BravaFen;

namespace SolsaVel.Core.Services
{
    public class AppApiSettings
    {
        public string AppName { get; set; }
        public int? SquareUp { get; set; }
        public string AutoStart { get; set; }

        public ProjectionModeEnum? ProjectionMode { get; set; }
    }
}
