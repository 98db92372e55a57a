/*
 * Contract that converts a BravaFen BravodexResult into a MeasurementResult for a mode, picks a
 * specific result by result type or by mode, and lists raw or consolidated warnings. The SytaRia
 * alias points at SytaRia.Model.Inputs.
 */
using SytaRia = SytaRia.Model.Inputs;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementResultHandler
    {
        /// <summary>
        /// inProgress defaults to false.
        /// </summary>
        MeasurementResult GetResult(MeasurementMode mode, BravaFen.BravodexResult result, bool inProgress = false);
        BravaFen.BravodexSpecificResult GetSpecificResult(BravaFen.BravodexResult result, BravaFen.BravodexSpecificResultTypesEnum resultType);
        BravaFen.BravodexSpecificResult GetSpecificResult(BravaFen.BravodexResult result, MeasurementMode mode);

        List<BravaFen.BravodexWarning> GetWarnings(BravaFen.BravodexResult result, BravaFen.BravodexSpecificResult specificResult);
        List<BravaFen.BravodexWarning> GetConsolidatedWarnings(BravaFen.BravodexResult result, BravaFen.BravodexSpecificResult specificResult);
    }
}
