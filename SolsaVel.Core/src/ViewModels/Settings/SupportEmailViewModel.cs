/*
 * Runs the support request form: an optional preselected category comes in as the navigation
 * parameter, and the message, category and sending flag drive CanSend. Send waits at least 500 ms
 * and, if a measurement is still being saved, up to 30 s for it to finish. It then gathers
 * attachments (the last measurement file, the generated support settings data and a dump of the
 * in-memory log) and submits them through the support controller. A cancellation source is created
 * on each send and cancelled when the view is finishing, which ends that wait early and is passed
 * on to the submission.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class SupportEmailViewModel : BaseViewModel<SupportCategory>
    {
        private readonly ISupportController _supportController;
        private readonly IToastService _toastService;
        private readonly IDialogService _dialogService;
        private readonly IMeasurementDataSaver _measurementDataSaver;
        private readonly IFileSystem _fileSystem;
        private readonly ISupportSettingsService _supportSettingsService;

        /// <summary>
        /// This stays null until the first Send and is replaced on each send; ViewDestroy cancels
        /// whichever source is current.
        /// </summary>
        private CancellationTokenSource? _cancelationTokenSource;

        #region Bindings

        private bool _isSending = false;
        public bool IsSending
        {
            get => _isSending;
            set
            {
                // Each of these setters also raises CanSend, because CanSend is computed from them
                // and has no notification of its own.
                SetProperty(ref _isSending, value);
                RaisePropertyChanged(() => CanSend);
            }
        }

        private string _supportMessage = string.Empty;
        public string SupportMessage
        {
            get => _supportMessage;
            set
            {
                SetProperty(ref _supportMessage, value );
                RaisePropertyChanged(() => CanSend);
            }
        }

        private SupportCategory _category = SupportCategory.None;
        public SupportCategory Category
        {
            get => _category;
            set
            {
                SetProperty(ref _category, value);
                RaisePropertyChanged(() => CanSend);
            }
        }

        /// <summary>
        /// For example, an empty message, a message equal to the hint text, a category of None, or
        /// a send in progress each make this false.
        /// </summary>
        public bool CanSend => !IsSending
                               && !string.IsNullOrEmpty(SupportMessage)
                               && !string.Equals(SupportMessage, Localisation.Send_Support_Email_Message_Hint)
                               && Category != SupportCategory.None;

        #endregion

        private IMvxAsyncCommand? _sendCommand;
        public IMvxAsyncCommand SendCommand => _sendCommand ?? (_sendCommand = new MvxAsyncCommand(Send));

        public SupportEmailViewModel(IToastService toastService, 
                                    IDialogService dialogService,
                                    IMeasurementDataSaver measurementDataSaver, 
                                    IFileSystem fileSystem, 
                                    ISupportController supportController,
                                    ISupportSettingsService supportSettingsService,
                                    IMvxNavigationService navigationService) : base(navigationService)
        {
            _supportController = supportController;
            _toastService = toastService;
            _dialogService = dialogService;
            _fileSystem = fileSystem;
            _measurementDataSaver = measurementDataSaver;
            _supportSettingsService = supportSettingsService;
        }

        public override Task Initialize()
        {
            // Navigating with None selects Other, so the form opens with a category that already
            // satisfies CanSend.
            if (Parameter != SupportCategory.None)
                Category = Parameter;
            else
                Category = SupportCategory.Other;

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedSupportRequestFormEvent);
            base.ViewAppeared();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The source is cancelled only when the view is finishing; a view that is only being
            // torn down temporarily keeps a running send going.
            if (viewFinishing)
                _cancelationTokenSource?.Cancel();
            base.ViewDestroy(viewFinishing);
        }

        #region Commands

        /// <summary>
        /// These switches are fixed; the database file is never attached because IncludeDatabase
        /// always returns false.
        /// </summary>
        private bool IncludeLastMeasurement => true;
        private bool IncludeDatabase => false;
        private bool IncludeLog => true;
        private bool IncludeSettings => true;

        private IMvxCommand<SupportCategory>? _setCategoryCommand;
        public IMvxCommand<SupportCategory> SetCategoryCommand => _setCategoryCommand ?? (_setCategoryCommand = new MvxCommand<SupportCategory>(SetCategory));

        private void SetCategory(SupportCategory category)
        {
            Category = category;
        }

        private async Task Send()
        {
            // This repeats the CanSend check, so a second tap made while IsSending is already true
            // returns at once.
            if (!CanSend)
            {
                return;
            }

            IsSending = true;

            // Create a cancellation token source and wait for all attachments to be ready before firing
            _cancelationTokenSource = new CancellationTokenSource();
            // Because of the 500 ms floor, the sending state stays visible for at least half a
            // second even when no measurement save is pending.
            var minWait = Task.Delay(500);
            var waitAllAttachments = WaitForAttachmentsReady();
            await Task.WhenAll(new Task[]
            {
                minWait,
                waitAllAttachments
            });

            // A cancellation during the wait stops here, so nothing is attached or sent and the
            // form leaves the sending state.
            if (_cancelationTokenSource.IsCancellationRequested)
            {
                IsSending = false;
                return;
            }

            // Gather and send all of the above attachments in the support email
            var attachments = new List<(string, string)>();
            // If the wait ended on the 30 s timeout, the saver may still not report ready, and in
            // that case the measurement is left out.
            if (IncludeLastMeasurement && _measurementDataSaver.HasDataReady)
                attachments.Add((_measurementDataSaver.PathToLastMeasurementFile, "application/bravodex"));
            if (IncludeDatabase)
                attachments.Add((_fileSystem.DatabasePath, "application/x-sqlite3"));
            if (IncludeSettings)
            {
                // The returned string is added as the first value of the attachment tuple, in the
                // same slot as the file paths; a null or empty result adds nothing.
                var data = await _supportSettingsService.GenerateSupportData();
                if (!string.IsNullOrEmpty(data))
                    attachments.Add((data, "application/bravodex"));
            }
            if (IncludeLog)
            {
                Logger.Singleton.Debug(nameof(SupportEmailViewModel), "Preparing Log for Email");
                // The log file keeps a fixed name in the cache folder, so each send overwrites the
                // previous dump.
                var logFileName = "Support-Log.txt";
                var file = Path.Combine(_fileSystem.CachePath, logFileName);
                var logger = Logger.Singleton.GetLoggingService<InMemoryLoggingService>();
                var log = logger.Dump();
                File.WriteAllText(file, log.ToString());
                attachments.Add((file, "text/plain"));
            }

            // Submit the request, close the form on success
            var submitted = await _supportController.SendSupportRequest(Category, SupportMessage, attachments, _cancelationTokenSource.Token);
            // The sending flag and the analytics event are set whatever the result; only a
            // successful submission shows the toast and closes the form, so after a failure the
            // message stays in place for another try.
            IsSending = false;

            AnalyticsService.Track(AnalyticsConstants.UserEvents.SubmittedSupportRequestEvent);

            if (submitted)
            {
                _toastService.Show(Localisation.Support_Request_Submitted);
                await Close();
            }
        }

        private async Task WaitForAttachmentsReady()
        {
            // When no save is in progress this returns at once, and only the 500 ms delay is
            // awaited.
            if (_measurementDataSaver.IsSaving)
            {
                // Without a completion task there is nothing to wait on, so the user gets an error
                // dialog and the send continues once it is dismissed.
                if (_measurementDataSaver.CompletionSource?.Task == null)
                {
                    await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Send_Support_Email_Dialog_Error_Body);
                }
                else
                {
                    // The null-forgiving operator relies on Send creating the source before
                    // calling this. Cancelling the token completes the delay early, and WhenAny
                    // does not rethrow that, so Send sees the cancellation at its next check.
                    var timeout = Task.Delay(30000, _cancelationTokenSource!.Token);
                    await Task.WhenAny(timeout, _measurementDataSaver.CompletionSource.Task);
                }
            }
        }

        #endregion
    }
}
