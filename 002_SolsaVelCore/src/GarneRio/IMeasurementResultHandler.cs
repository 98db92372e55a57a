using SytaRia = SytaRia.Model.Inputs;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementResultHandler
    {
        /// <summary>
        /// inProgress defaults to false. The two GetSpecificResult overloads below choose the
        /// specific result either by explicit type or from the mode.
        /// </summary>
        MeasurementResult GetResult(MeasurementMode mode, BravaFen.MoasureResult result, bool inProgress = false);
        BravaFen.MoasureSpecificResult GetSpecificResult(BravaFen.MoasureResult result, BravaFen.MoasureSpecificResultTypesEnum resultType);
        BravaFen.MoasureSpecificResult GetSpecificResult(BravaFen.MoasureResult result, MeasurementMode mode);

        /// <summary>
        /// GetWarnings and GetConsolidatedWarnings take identical inputs; only the method chosen
        /// decides which list comes back.
        /// </summary>
        List<BravaFen.MoasureWarning> GetWarnings(BravaFen.MoasureResult result, BravaFen.MoasureSpecificResult specificResult);
        List<BravaFen.MoasureWarning> GetConsolidatedWarnings(BravaFen.MoasureResult result, BravaFen.MoasureSpecificResult specificResult);
    }
}
