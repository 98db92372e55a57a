/*
 * Pairs a background image with a measurement result as the outcome of a background edit.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class BackgroundEditViewModelResult
    {
        public BackgroundImage Background { get; set; }

        public MeasurementResult Result { get; set; }
    }
}
