/*
 * Gives the area of a measurement result layer by forwarding the layer to the injected layer
 * service. The controller keeps no state beyond that service reference and does no calculation
 * itself.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Controllers
{
    public class MeasurementLayersController : IMeasurementLayersController
    {
        private readonly IMeasurementResultLayerService _measurementResultLayerService;

        public MeasurementLayersController(IMeasurementResultLayerService measurementResultLayerService)
        {
            _measurementResultLayerService = measurementResultLayerService;
        }

        public double GetAreaFromMeasurementResultLayer(MeasurementResultLayer measurementResultLayer)
        {
            return _measurementResultLayerService.GetArea(measurementResultLayer);
        }
    }
}
