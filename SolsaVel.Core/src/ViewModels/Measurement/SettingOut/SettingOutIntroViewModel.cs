/*
 * Intro step of setting out. It starts the compass and keeps the Continue command disabled for a
 * fixed spin-up period each time the view appears. Continue then returns the incoming target list
 * as the result. When the view disappears the compass is stopped, unless Continue was used, in
 * which case it keeps running after the datum reference is sampled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Strings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    public class SettingOutIntroViewModel : BaseViewModelReturn<List<Target>, List<Target>>
    {
        private readonly IBrowserService _browserService;
        private readonly ICompassService _compassService;

        public string MainText => Localisation.Setting_Out_Intro_Edge_Body;

        public SettingOutIntroViewModel(IMvxNavigationService navigationService, IBrowserService browserService, ICompassService _compassService)
            : base(navigationService)
        {
            _browserService = browserService;
            this._compassService = _compassService;
            CompassSpinUpDuration = TimeSpan.FromSeconds(3);
            _stopCompassOnClose = true;
            _compassSpinUpInProgress = true;
        }

        protected override bool CloseOnRestoreFromProcessDeath => true;
        readonly TimeSpan CompassSpinUpDuration;
        bool _stopCompassOnClose;

        #region View Bound Props

        private IMvxAsyncCommand _continueCommand;
        public IMvxAsyncCommand ContinueCommand
        {
            // CanExecute is re-queried only when the timer raises CanExecuteChanged; setting the
            // spin-up flag alone does not notify the command.
            get => _continueCommand ?? (_continueCommand = new MvxAsyncCommand(OnContinue, () => !CompassSpinUpInProgress));
        }

        private IMvxAsyncCommand _helpCommand;
        public IMvxAsyncCommand HelpCommand
        {
            get => _helpCommand ?? (_helpCommand = new MvxAsyncCommand(OnHelp));
        }

        System.Timers.Timer _compassSpinUpTimer;

        private bool _compassSpinUpInProgress;
        public bool CompassSpinUpInProgress
        {
            get => _compassSpinUpInProgress;
            set => SetProperty(ref _compassSpinUpInProgress, value);
        }
        #endregion

        public override Task Initialize()
        {
            _compassService.Start();
            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Started again on every appearance, since ViewDisappeared may have stopped it.
            _compassService.Start();
            StartSpinUpTimer();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            StopSpinUpTimer();
            if(_stopCompassOnClose)
                _compassService.Stop();
        }

        #region Bound Methods

        private Task OnHelp() => _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);
        private Task OnContinue()
        {
            // Guards against running before spin-up ends even if the view invokes the command
            // without checking CanExecute.
            if (CompassSpinUpInProgress)
                return Task.CompletedTask;

            _stopCompassOnClose = false;

            _compassService.SampleDatumReference();
            // The result is a new list holding the same targets as Parameter.
            Result = new List<Target>(Parameter);
            DoReturn();

            return Task.CompletedTask;
        }

        private void StartSpinUpTimer()
        {
            // Any earlier timer is disposed first, so reappearing never leaves two timers running
            // and always restarts the full three-second wait.
            StopSpinUpTimer();

            CompassSpinUpInProgress = true;

            // AutoReset keeps its default of true, so Elapsed repeats every period until
            // StopSpinUpTimer runs; repeat firings only set the flag false again.
            _compassSpinUpTimer = new System.Timers.Timer(CompassSpinUpDuration);
            _compassSpinUpTimer.Elapsed += OnTimerElapsed;
            _compassSpinUpTimer.Start();
        }

        private void StopSpinUpTimer()
        {
            _compassSpinUpTimer?.Stop();
            _compassSpinUpTimer?.Dispose();
            _compassSpinUpTimer = null;
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, not on the UI thread.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            CompassSpinUpInProgress = false;
            ContinueCommand?.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
