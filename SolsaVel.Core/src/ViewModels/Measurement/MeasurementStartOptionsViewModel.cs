/*
 * Lets the user pick a measurement type and returns it through the base return mechanism.
 * Initialize decides whether set-out (Target) is allowed, using the current module's pro flag or a
 * developer setting, so it must run before a choice is made. A Target choice without that
 * permission returns nothing and shows a pro-required dialog instead. The dialog's outcome is
 * tracked and may open a help page in the browser.
 */
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross;

namespace SolsaVel.Core.ViewModels.Measurement {
    public class MeasurementStartOptionsViewModel : BaseViewModelReturn<MeasurementType?> {
        public string Title => Localisation.Start_Measurement_Options_Page_Title;
        public bool EnableSetOut { get; private set; }
        private bool _showingProDialog = false;
        public IMvxAsyncCommand OnHelpCommand =>
            _onHelpCommand ??= new MvxAsyncCommand(OnHelpCommandTapped);
        private IMvxAsyncCommand? _onHelpCommand;

        public MeasurementStartOptionsViewModel(ICalnoFen deviceController, IBrowserService browserService
            , IAnalyticsService analyticsService, IMvxNavigationService navigationService) : base(navigationService) {
            _deviceController = deviceController;
            _browserService = browserService;
            _analyticsService = analyticsService;
        }

        public override Task Initialize() {
            BravodexModule? currentModule = _deviceController.CurrentModule();

            // Either a pro module or the developer override enables set-out. With no current
            // module and the override off, set-out stays disabled.
            EnableSetOut = currentModule?.IsProModule == true || DeveloperSettings.PretendM2ProSelected;
            return base.Initialize();
        }

        public void ReturnMeasurementType(MeasurementType measurementType) {
            if (measurementType == MeasurementType.Target && !EnableSetOut) {
                // The flag stops repeated taps from stacking dialogs, and it is cleared once the
                // dialog closes.
                if (_showingProDialog) return;
                _showingProDialog = true;
                // The dialog runs without being awaited and no result is set, so the page stays
                // open.
                Task.Run(ShowProDialog);
                return;
            }
            // Any other type, or Target when allowed, is returned and the page closes.
            Result = measurementType;
            DoReturn(true);
        }

        private Task OnHelpCommandTapped() => _browserService.OpenBrowser(BrowserService.MeasurementTypeHelpUrl);

        private async Task ShowProDialog()
        {
            // Set only by the Learn More button callback, and read after the dialog completes.
            bool showLearnMore = false;
            await DialogService.ShowOptionsAsync(
                Localisation.Bravodex_Pro_Required_Layout_Dialog_Title,
                string.Format(Localisation.Bravodex_Pro_Required_Layout_Dialog_Body, Localisation.Account_And_Device_Management_Title),
                (Localisation.Bravodex_Pro_Required_Layout_Dialog_Confirmation, () => Task.CompletedTask),
                ButtonStyle.Positive,
                DialogIcon.Information,
                (Localisation.Bravodex_Pro_Required_Layout_Dialog_Learn_More, () =>
                {
                    showLearnMore = true;
                    return Task.CompletedTask;
                }),
                ButtonStyle.Neutral);
            _showingProDialog = false;

            _analyticsService.Track(AnalyticsConstants.UserEvents.M2PRORequiredDialogShown, 
                (AnalyticsConstants.Properties.ContextProperty, @"Select Measurement Type"),
                (AnalyticsConstants.Properties.Action, showLearnMore ? @"Learn More" : @"Closed"),
                (AnalyticsConstants.Properties.HasM2PRO, _deviceController.CurrentModules?.Any(x => x.IsProModule) ?? false));

            // The browser opens only after the dialog has closed and the event has been tracked.
            if (showLearnMore) await _browserService.OpenBrowser(BrowserService.LayoutModeDisabledDialogUrl);
        }
        
        private readonly ICalnoFen _deviceController;
        private readonly IBrowserService _browserService;
        private readonly IAnalyticsService _analyticsService;
    }
}
