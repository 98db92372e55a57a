/*
 * Computes the area of a single measurement result layer as a double.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.Services
{
    public interface IMeasurementResultLayerService
    {
        double GetArea(MeasurementResultLayer measurementResultLayer);
    }
}
