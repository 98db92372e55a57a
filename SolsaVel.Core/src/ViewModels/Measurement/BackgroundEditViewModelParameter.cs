/*
 * Carries the background edit screen's inputs: a measurement, view information, a width and
 * height, drawing data, and an earlier result that JSON serialization leaves out.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using Newtonsoft.Json;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class BackgroundEditViewModelParameter
    {
        public MeasurementResult Measurement { get; set; }

        public ViewInformation ViewInformation { get; set; }

        public int Width { get; set; }
        
        public  int Height { get; set; }

        public SkiaDrawingEventArgs DrawingData { get; set; }

        [JsonIgnore]
        public BackgroundEditViewModelResult OriginalResult { get; set; }
    }
}
