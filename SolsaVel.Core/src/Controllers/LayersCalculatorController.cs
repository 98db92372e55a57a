/*
 * Returns the area of a measurement result layer by passing the layer unchanged to the injected
 * layer service. The controller keeps no state beyond that service reference and adds no logic of
 * its own.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Controllers
{
    public class LayersCalculatorController : ILayersCalculatorController
    {
        private readonly IMeasurementResultLayerService _measurementResultLayerService;

        public LayersCalculatorController(IMeasurementResultLayerService measurementResultLayerService)
        {
            _measurementResultLayerService = measurementResultLayerService;
        }
        public double GetAreaFromMeasurementResultLayer(MeasurementResultLayer measurementResultLayer)
        {
            return _measurementResultLayerService.GetArea(measurementResultLayer);
        }
    }
}
