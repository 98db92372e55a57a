using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.SaveState;

namespace SolsaVel.Core.Services.Interfaces
{
    /// <summary>
    /// Tracks save state per MeasurementResult. The query and both Mark methods each return a
    /// SaveState for that result.
    /// </summary>
    public interface ISaveStateService
    {
        bool HasUnsavedChanged { get; }

        SaveState GetSaveState(MeasurementResult measurementResult);

        SaveState MarkAsSaved(MeasurementResult measurementResult);

        SaveState MarkAsChanged(MeasurementResult measurementResult);

        /// <summary>
        /// If there are unsaved changes, shows a dialog offering to save.
        /// </summary>
        /// <returns></returns>
        Task<SaveAction> ShowSavePromptIfNecessary(MeasurementResult measurementResult);
    }
}
