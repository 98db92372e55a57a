/*
 * Lets the user choose between linear and true height for trace path elevation. Each time the view
 * appears, the stored setting is read and the matching choice is applied, which sets both the
 * description text and SelectedChoice. The linear and true height commands change only this
 * pending selection. Save writes it to MeasurementModeOptionSettings, tracks the change and closes
 * the screen, so leaving without saving keeps the stored value. Help tracks an event and opens the
 * help page in a browser.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class TracePathElevationViewModel : BaseViewModel
    {
        private readonly IBrowserService _browserService;
        private readonly IAnalyticsService _analyticsService;

        private MeasurementModeOptionSettings.TracePathElevationEnum _selectedChoice;
        public MeasurementModeOptionSettings.TracePathElevationEnum SelectedChoice
        {
            get => _selectedChoice;
            set
            {
                // Unlike SetProperty, this raises a change notification on every assignment, even
                // when the value is unchanged.
                _selectedChoice = value;
                RaisePropertyChanged(nameof(SelectedChoice));
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _choiceDescription;
        public string ChoiceDescription
        {
            get => _choiceDescription;
            set => SetProperty(ref _choiceDescription, value);
        }

        private IMvxCommand _helpCommand;
        public IMvxCommand HelpCommand => _helpCommand ?? (_helpCommand = new MvxAsyncCommand(OnHelp));

        private Task OnHelp()
        {
            // The event is tagged with the help menu type so it can be told apart from other help
            // openings; this goes through the inherited AnalyticsService, while OnSave uses the
            // injected service.
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent, (AnalyticsConstants.Properties.MenuTypeProperty, AnalyticsConstants.Values.MenuHelpInterpZValue));
            return _browserService.OpenBrowser(BrowserService.InterpZHelpUrl);
        }

        private IMvxCommand _saveCommand;
        public IMvxCommand SaveCommand => _saveCommand ?? (_saveCommand = new MvxAsyncCommand(OnSave));

        private IMvxCommand _linearHeightCommand;
        public IMvxCommand LinearHeightCommand =>
            _linearHeightCommand ?? (_linearHeightCommand = new MvxCommand(OnLinearHeight));

        private IMvxCommand _trueHeightCommand;
        public IMvxCommand TrueHeightCommand => _trueHeightCommand ?? (_trueHeightCommand = new MvxCommand(OnTrueHeight));

        public TracePathElevationViewModel(IBrowserService browserService,
                                           IMvxNavigationService navigationService,
                                           IAnalyticsService analyticsService) : base(navigationService)
        {
            _browserService = browserService;
            _analyticsService = analyticsService;
            Title = Localisation.Trace_Path_Elevation_Title;
        }

        /// <summary>
        /// The description is set before the choice, so by the time SelectedChoice notifies, the
        /// description text already matches it.
        /// </summary>
        private void OnLinearHeight()
        {
            ChoiceDescription = Localisation.Trace_Path_Elevation_Linear_Height_Description;
            SelectedChoice = MeasurementModeOptionSettings.TracePathElevationEnum.LinearHeight;
        }

        private void OnTrueHeight()
        {
            ChoiceDescription = Localisation.Trace_Path_Elevation_True_Height_Description; 
            SelectedChoice = MeasurementModeOptionSettings.TracePathElevationEnum.TrueHeight;
        }

        /// <summary>
        /// Every time the view appears, the selection is reset from the stored setting, so an
        /// unsaved pick is dropped; any value other than LinearHeight is shown as TrueHeight.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            if (MeasurementModeOptionSettings.TracePathElevation == MeasurementModeOptionSettings.TracePathElevationEnum.LinearHeight)
                OnLinearHeight();
            else
                OnTrueHeight();
        }

        private Task OnSave()
        {
            // The setting is stored before tracking and closing, so it is saved even if a later
            // step fails.
            MeasurementModeOptionSettings.TracePathElevation = SelectedChoice;
            // The value property carries the enum member name, for example "LinearHeight", and the
            // context marks the change as coming from settings.
            _analyticsService.Track(AnalyticsConstants.UserEvents.TracePathElevationChangeEvent, (AnalyticsConstants.Properties.ValueProperty, SelectedChoice.ToString()), (AnalyticsConstants.Properties.ContextProperty, "Setting"));
            return Close();
        }
    }
}
