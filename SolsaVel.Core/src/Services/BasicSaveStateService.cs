/*
 * Tracks unsaved changes and the last save time for one measurement at a time, resetting whenever
 * a measurement with a different Id arrives. ShowSavePromptIfNecessary asks the user what to do
 * with unsaved changes and waits on a TaskCompletionSource that the dialog's button commands
 * complete.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.SaveState;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;

namespace SolsaVel.Core.Services
{
    public class BasicSaveStateService : ISaveStateService
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Both fields describe only the measurement in measurementId and are reset by
        /// CheckMeasurementId.
        /// </summary>
        private DateTime? _lastSaved;
        private bool _unsavedChanges;

        public bool HasUnsavedChanged => _unsavedChanges;

        /// <summary>
        /// Null until the first non-null measurement is seen.
        /// </summary>
        private Guid? measurementId;

        /// <summary>
        /// Replaced on each prompt and completed by whichever button command runs first.
        /// </summary>
        private TaskCompletionSource<SaveAction> _completionSource;

        public BasicSaveStateService(IDateTimeService dateTimeService, IDialogService dialogService)
        {
            _dateTimeService = dateTimeService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Returns a snapshot of the state, or null for a null measurement, after switching
        /// tracking to this measurement if needed.
        /// </summary>
        public SaveState? GetSaveState(MeasurementResult? measurementResult)
        {
            if (measurementResult == null)
                return null;

            CheckMeasurementId(measurementResult);

            return new SaveState
            {
                LastSaved = _lastSaved,
                UnsavedChanges = _unsavedChanges
            };
        }

        public SaveState? MarkAsChanged(MeasurementResult? measurementResult)
        {
            if (measurementResult == null)
                return null;

            CheckMeasurementId(measurementResult);

            _unsavedChanges = true;

            return new SaveState
            {
                LastSaved = _lastSaved,
                UnsavedChanges = _unsavedChanges
            };
        }

        public SaveState? MarkAsSaved(MeasurementResult? measurementResult)
        {
            if (measurementResult == null)
                return null;

            CheckMeasurementId(measurementResult);

            _unsavedChanges = false;
            // The time comes from the injected service, so tests can control it.
            _lastSaved = _dateTimeService.UtcNow;

            return new SaveState
            {
                LastSaved = _lastSaved,
                UnsavedChanges = _unsavedChanges
            };
        }

        /// <summary>
        /// If the Id differs from the tracked one, tracking moves to the new measurement with no
        /// save time and no unsaved changes. For example, with unsaved changes on A, a call with B
        /// resets the state, and returning to A does not restore A's changes. Callers pass non-null
        /// measurements.
        /// </summary>
        private void CheckMeasurementId(MeasurementResult? measurementResult)
        {
            if (measurementId.HasValue && measurementResult.Id == measurementId)
                return;

            measurementId = measurementResult.Id;
            _lastSaved = null;
            _unsavedChanges = false;
        }

        public async Task<SaveAction> ShowSavePromptIfNecessary(MeasurementResult? measurementResult)
        {
            if (measurementResult == null)
                return SaveAction.ContinueWithoutSaving;

            var saveState = GetSaveState(measurementResult);

            // The prompt appears only when the measurement has unsaved changes. Otherwise the
            // caller continues without saving.
            if (saveState?.UnsavedChanges ?? false)
            {
                _completionSource = new TaskCompletionSource<SaveAction>();

                var didShowDialog = await _dialogService.ShowOptionsAsync(
                    Localisation.Save_Prompt_Title,
                    Localisation.Save_Prompt_Message,
                    (text: Localisation.Save_Prompt_Dont_Save_Button, command: ContinueWithoutSaving),
                    ButtonStyle.Neutral,
                    DialogIcon.Information,
                    (text: Localisation.Save_Prompt_Save_Button, command: SaveAndContinue),
                    ButtonStyle.Positive,
                    (text: string.Empty, command: Cancel),
                    ButtonStyle.Cancel,
                    null,
                    Orientation.Horizontal,
                    true,
                    null);

                // If the dialog never appeared, the result is Cancel and the completion source is
                // left unset.
                if (!didShowDialog)
                {
                    Logger.Singleton.Warn(nameof(BasicSaveStateService), "Tried to show save prompt dialog but it failed to show - cancelling");
                    return SaveAction.Cancel;
                }

                // Waits until a button command completes the source, so this await only finishes
                // once the user picks an option.
                return await _completionSource.Task;
            }

            return SaveAction.ContinueWithoutSaving;
        }

        /// <summary>
        /// Each command completes the pending prompt with its action. TrySetResult means only the
        /// first command to run decides the result, and later taps are ignored.
        /// </summary>
        private async Task SaveAndContinue()
        {
            await Task.FromResult(0);

            _completionSource?.TrySetResult(SaveAction.Save);
        }

        private async Task ContinueWithoutSaving()
        {
            await Task.FromResult(0);

            _completionSource?.TrySetResult(SaveAction.ContinueWithoutSaving);
        }

        private async Task Cancel()
        {
            await Task.FromResult(0);

            _completionSource?.TrySetResult(SaveAction.Cancel);
        }
    }
}
