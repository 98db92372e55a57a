/*
 * Event data for a drawing request: file name, measurement, and whether to reset the projection.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.SkiaLib
{
    public class SkiaDrawingEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public MeasurementResult Measurement { get; set; }
        public bool ResetProjection { get; set; } = false;
    }
}
