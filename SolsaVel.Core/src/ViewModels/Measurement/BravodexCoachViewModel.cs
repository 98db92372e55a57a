/*
 * Coach screen that steps through the improvement-suggestion feedback items of a measurement
 * result. Initialize loads the result from Parameter.Current into the warnings and the controller,
 * then syncs the counters for the active item. The next and previous commands walk
 * FilteredFeedbackItems cyclically, skipping Summary entries and matching the active item by type
 * and level. Each move ends in OnActiveFeedbackItemChange, which refreshes TotalWarnings and the
 * one-based CurrentWarningsNumber. Tapping a warning opens the detail screen, and opening,
 * expanding and closing are tracked in analytics.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class BravodexCoachViewModel : BaseSkiaViewModel
    {
        IMvxAsyncCommand<IFeedbackItem> _showWarningDetailCommand;
        IMvxCommand _nextWarningCommand;
        IMvxCommand _previousWarningCommand;

        private int _totalWarnings;
        private int _currentWarningNumber;

        public BravodexCoachViewModel(
          IDeviceInfoService deviceInfoService,
          ISkiaMeasurementController skiaMeasurementController,
          IDialogService dialogService,
          ISaveStateService saveStateService,
          ICoachService coachService,
          IMvxNavigationService navigationService)
          : base(
                deviceInfoService,
                skiaMeasurementController,
                dialogService,
                saveStateService,
                coachService,
                navigationService)
        { }

        /// <summary>
        /// After process death this screen closes itself rather than being restored.
        /// </summary>
        protected override bool CloseOnRestoreFromProcessDeath => true;

        public IMvxAsyncCommand<IFeedbackItem> ShowWarningDetailCommand => this._showWarningDetailCommand ??
                                                                           (this._showWarningDetailCommand = new MvxAsyncCommand<IFeedbackItem>(this.OnShowWarningDetail));

        public IMvxCommand NextWarningCommand => _nextWarningCommand ?? (_nextWarningCommand = new MvxCommand(OnNextWarning));

        public IMvxCommand PreviousWarningCommand => _previousWarningCommand ?? (_previousWarningCommand = new MvxCommand(OnPreviousWarning));

        public override bool CanSetUserTag()
        {
            return false;
        }

        public int TotalWarnings
        {
            get => _totalWarnings;
            set => SetProperty(ref _totalWarnings, value);
        }

        public int CurrentWarningsNumber
        {
            get => _currentWarningNumber;
            set => SetProperty(ref _currentWarningNumber, value);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            var skiaResult = Parameter.Current;
            SetWarnings(skiaResult);

            _skiaMeasurementController.SetResult(skiaResult, false);

            // Syncs the counters for whichever item is active once the result is loaded; this does
            // nothing while no item is active or FilteredFeedbackItems is null.
            OnActiveFeedbackItemChange(ActiveFeedbackItem);

            // CoachableRenderer may be absent, so warnings are only switched on when it exists.
            if (CoachableRenderer != null)
            {
                CoachableRenderer.ShouldShowWarnings = true;
            }

            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedImprovementSuggestionsEvent);

            // Raised after setup so bound views pick up the projection and gesture modes for this
            // screen.
            await RaisePropertyChanged(() => ProjectionMode);
            await RaisePropertyChanged(() => GestureMode);
        }

        protected override void SetupSkiaRenderer()
        {
            base.SetupSkiaRenderer();

            // Turns off the scale marker and last-point highlighting on top of the base renderer
            // theme.
            Renderer.Theme.RenderScaleMarker = false;
            Renderer.Theme.HighlightLastPoints = false;
        }

        protected override bool InProgressMeasurement => false;

        /// <summary>
        /// Canvas taps are not handled on this screen; returning false leaves them unconsumed.
        /// </summary>
        public override bool OnTap(SKPoint viewPoint)
        {
            return false;
        }

        private Task OnShowWarningDetail(IFeedbackItem feedbackItem)
        {
            // A null list counts as empty, because the lifted comparison null > 0 is false.
            if (!(FilteredFeedbackItems?.Count > 0) ||
                feedbackItem == null)
            {
                return Task.CompletedTask;
            }

            AnalyticsService?.Track(AnalyticsConstants.UserEvents.ExpandedImprovementSuggestionEvent,
                (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id),
                (AnalyticsConstants.Properties.WarningTypeProperty, ActiveFeedbackItem.FeedbackType.ToString()),
                (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString()));

            // The detail screen gets the tapped item, the whole filtered list and the stick
            // recorded in the current result.
            var parameter = new MeasurementWarningDetailViewModelParameter()
            {
                SelectedFeedbackItem = feedbackItem,
                FeedbackItems = FilteredFeedbackItems,
                UsedStick = Parameter.Current.StickUsed
            };

            return NavigationService.Navigate<MeasurementWarningDetailViewModel, MeasurementWarningDetailViewModelParameter>(parameter);
        }

        /// <summary>
        /// Non-Summary items are scanned, and the one after the item matching the active type and
        /// level becomes active. If nothing follows, or nothing matches, selection wraps to the
        /// first non-Summary item. For example, with A, Summary, B, C and C active, no later item
        /// exists, so A is chosen.
        /// </summary>
        private void OnNextWarning()
        {
            var found = false;
            var wasSet = false;

            foreach (var item in FilteredFeedbackItems)
            {
                if (item.FeedbackType == FeedbackType.Summary)
                {
                    continue;
                }

                if (item.FeedbackType == ActiveFeedbackItem?.FeedbackType && item.FeedbackLevel == ActiveFeedbackItem?.FeedbackLevel)
                {
                    found = true;
                    continue;
                }

                if (found)
                {
                    ActiveFeedbackItem = item;
                    wasSet = true;
                    break;
                }
            }

            if (!wasSet)
            {
                ActiveFeedbackItem = FilteredFeedbackItems?.FirstOrDefault(x => x.FeedbackType != FeedbackType.Summary);
            }


            OnActiveFeedbackItemChange(ActiveFeedbackItem);
        }

        /// <summary>
        /// previousItem starts as the last non-Summary item, so matching the first item wraps to
        /// the end. For example, with A, B, C and A active, C becomes active; with B active, A
        /// does. If no item matches, ActiveFeedbackItem is left unchanged.
        /// </summary>
        private void OnPreviousWarning()
        {
            var lastItem = FilteredFeedbackItems?.LastOrDefault(x => x.FeedbackType != FeedbackType.Summary);
            var previousItem = lastItem;

            foreach (var item in FilteredFeedbackItems)
            {
                if (item.FeedbackType == FeedbackType.Summary)
                {
                    continue;
                }

                if (item.FeedbackType == ActiveFeedbackItem?.FeedbackType && item.FeedbackLevel == ActiveFeedbackItem?.FeedbackLevel)
                {
                    ActiveFeedbackItem = previousItem;
                    break;
                }

                previousItem = item;
            }

            OnActiveFeedbackItemChange(ActiveFeedbackItem);
        }

        protected override void OnActiveFeedbackItemChange(IFeedbackItem feedbackItem)
        {
            // Returns early when there is nothing to count, leaving the counters as they were.
            if (feedbackItem == null || FilteredFeedbackItems == null) return;
            base.OnActiveFeedbackItemChange(feedbackItem);
            TotalWarnings = FilteredFeedbackItems.Count(x => x.FeedbackType != FeedbackType.Summary);
            // Uses the one-based position of ActiveFeedbackItem among the non-Summary items, so an
            // item missing from that list yields 0. For example, with Summary, A, B and B active,
            // the counters read 2 of 2.
            CurrentWarningsNumber = FilteredFeedbackItems.Where(x => x.FeedbackType != FeedbackType.Summary).ToList().IndexOf(ActiveFeedbackItem) + 1;
        }

        protected override Task Close()
        {
            AnalyticsService?.Track(AnalyticsConstants.UserEvents.HidImprovementSuggestionsEvent);

            return base.Close();
        }
    }
}
