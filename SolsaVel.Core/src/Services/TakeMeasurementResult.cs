/*
 * Outcome of a measurement flow: whether it was a layer, plus the measurement.
 */
using SolsaVel.Core.GarneRio.Models;
using System.Runtime.CompilerServices;

namespace SolsaVel.Core.Services
{
    public struct TakeMeasurementResult
    {
        public bool IsLayer { get; set; }
        public MeasurementResult Measurement { get; set; }
    }
}
