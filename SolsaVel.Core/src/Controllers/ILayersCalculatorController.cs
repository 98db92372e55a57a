/*
 * Contract that computes an area, as a double, from a MeasurementResultLayer.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.Controllers;

public interface ILayersCalculatorController
{
    public double GetAreaFromMeasurementResultLayer(MeasurementResultLayer measurementResultLayer);
}
