/*
 * Carries a path, its layer, optional path type and optional flight-point flag between measurement
 * views.
 */
using SolsaVel.Core.GarneRio.Models;
using BravaFen;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class MeasurementStartPathParameter {
        public bool? HasFlightPoints { get; set; }
        public BravodexPath Path { get; set; }
        public BravodexPath.BravodexPathType? CurrentPathType { get; set; }
        public MeasurementResultLayer Layer { get; set; }
    }
}
