/*
 * Same area-from-layer signature as ILayersCalculatorController, under a separate interface.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.Controllers;

public interface IMeasurementLayersController
{
    public double GetAreaFromMeasurementResultLayer(MeasurementResultLayer measurementResultLayer);
}
