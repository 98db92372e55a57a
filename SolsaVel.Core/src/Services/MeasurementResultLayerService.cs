/*
 * Reads a layer's area when its specific result is a polygon area result; any other result type
 * yields -1 to mark no area.
 */
using SolsaVel.Core.GarneRio.Models;
using BravaFen;

namespace SolsaVel.Core.Services
{
    public class MeasurementResultLayerService : IMeasurementResultLayerService
    {
        public double GetArea(MeasurementResultLayer measurementResultLayer)
        {
            return measurementResultLayer.SpecificResult is BravodexPolygonAreaResult polygonResult ? polygonResult.Area : -1;
        }
    }
}
