/*
 * Passes a measurement result and background flags into the measurement layers view, and carries
 * back whether a layer should be added or exported.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class MeasurementLayersViewModelParameter
    {
        public MeasurementResult MeasurementResult { get; set; }

        public bool HasBackground { get; set; }
        public bool BackgroundVisible { get; set; }
    }

    public class MeasurementLayersViewModelResult
    {
        public bool AddLayer { get; set; }

        public bool ExportLayer { get; set; }

        public int ExportedLayer { get; set; }
    }
}
