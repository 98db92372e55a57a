/*
 * Contract that writes settings into a StringBuilder, tracks a MeasurementResult asynchronously,
 * and decides from consolidated warnings whether a support tip is required.
 */
using SolsaVel.Core.Database.Data;
using SolsaVel.Core.GarneRio.Models;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementTrackingService
    {
        void AppendSettings(StringBuilder sb);
        Task TrackResult(MeasurementResult result);

        bool RequestSupportTipRequired(List<BravaFen.BravodexWarning> consolidatedWarnings);
    }
}
