using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.GarneRio
{
    /// <summary>
    /// Counts finished measurements and those that ended with an error. After repeated failures
    /// in a row the next failing result gets the request-support tip, unless it was dismissed.
    /// </summary>
    public class MeasurementTrackingService : IMeasurementTrackingService
    {
        private const int FailuresBeforeSupportTip = 3;

        private int _measurements;
        private int _failedMeasurements;
        private int _failedInARow;

        public Task TrackResult(MeasurementResult result)
        {
            if (result == null)
                return Task.CompletedTask;

            _measurements++;
            if (HasError(result.Warnings.Concat(result.ConsolidatedWarnings)))
            {
                _failedMeasurements++;
                _failedInARow++;
            }
            else
            {
                _failedInARow = 0;
            }

            Logger.Singleton.Info(nameof(MeasurementTrackingService), $"Tracked {result.Mode} result ({_failedInARow} failed in a row)");
            return Task.CompletedTask;
        }

        public bool RequestSupportTipRequired(List<BravodexWarning> consolidatedWarnings) =>
            HasError(consolidatedWarnings) && _failedInARow + 1 >= FailuresBeforeSupportTip && CoachSettings.ShowTipSupport;

        public void AppendSettings(StringBuilder sb)
        {
            sb.AppendLine($"Measurements: {_measurements}");
            sb.AppendLine($"Failed Measurements: {_failedMeasurements}");
            sb.AppendLine($"Failed In A Row: {_failedInARow}");
        }

        private static bool HasError(IEnumerable<BravodexWarning> warnings) =>
            warnings?.Any(x => x?.Level == BravodexWarning.WarningLevel.Error) == true;
    }
}
