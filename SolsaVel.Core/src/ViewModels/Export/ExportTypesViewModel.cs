/*
 * Decides which export formats a list of measurements allows and sends the user either to a
 * configuration screen or back to the caller with a chosen format. Initialize computes ExportFlags
 * once from Parameter, and every export command then checks that set, showing an information
 * dialog when its format is absent or navigating with the flags and the same list. For MSR, one
 * file closes immediately with MFile, while several open a settings list of MSRFormat values whose
 * answer arrives in OnResultReturned and becomes MFile or MZIP. ExportFormatResult carries the
 * single format returned on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Export
{
    /// <summary>
    /// Immutable holder for one ExportFormat. It is returned when this screen closes and is
    /// embedded in ExportStartMessage.
    /// </summary>
    public class ExportFormatResult
    {
        public ExportFormatResult(ExportFormat exportFormat)
        {
            Format = exportFormat;
        }

        public ExportFormat Format { get; }
    }

    public class ExportTypesViewModel : BaseViewModelReturn<List<ExportParameters>, ExportFormatResult>
    {
        /// <summary>
        /// The browser service is used only by the integrations command; the dialog service is used
        /// only for the disabled-format dialog.
        /// </summary>
        private readonly IBrowserService _browserService;
        private readonly IDialogService _dialogService;

        private string _title;
        /// <summary>
        /// True until Initialize finishes, so a view bound to Loading sees it clear only after
        /// ExportFlags is final.
        /// </summary>
        private bool _loading = true;
        private ExportFormat _exportFlags;
        private IMvxAsyncCommand _integrationsCommand;
        private IMvxAsyncCommand _exportPDFCommand;
        private IMvxAsyncCommand _exportCADCommand;
        private IMvxAsyncCommand _exportCSVCommand;
        private IMvxAsyncCommand _exportIMGCommand;
        private IMvxAsyncCommand _exportMSRCommand;

        public ExportTypesViewModel(
            IBrowserService browserService,
            IDialogService dialogService,
            IMvxNavigationService navigationService) : base(navigationService)
        {
            _browserService = browserService;
            _dialogService = dialogService;
        }

        protected override bool CloseOnRestoreFromProcessDeath => true;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        /// <summary>
        /// Bit set of allowed formats. It remains None when Parameter is null or empty, which makes
        /// the PDF, CAD and CSV commands show the disabled dialog.
        /// </summary>
        public ExportFormat ExportFlags
        {
            get => _exportFlags;
            set => SetProperty(ref _exportFlags, value);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Runs before Title and Loading are set, so ExportFlags is complete by the time
            // Loading becomes false.
            ShowExportOptions();

            Title = Localisation.Settings_Title_Export;
            Loading = false;
        }

        /// <summary>
        /// PNG, JPG and MFile are always set for a non-empty list. Each later block adds formats
        /// only when all measurements match its mode group. A mixed list such as Floorplan plus
        /// Draw2D matches none and keeps only the base formats, plus MZIP for several files.
        /// </summary>
        private void ShowExportOptions()
        {
            if (Parameter?.Any() is not true)
                return;

            ExportFormat exportFlags = ExportFormat.None;
            exportFlags |= ExportFormat.PNG;
            exportFlags |= ExportFormat.JPG;
            exportFlags |= ExportFormat.MFile;
            if (Parameter.Count() > 1)
                exportFlags |= ExportFormat.MZIP;

            // FLOOR PLAN MEASUREMENT
            if (Parameter?.All(x => x.Measurement?.Mode == MeasurementMode.Floorplan) is true)
            {
                // Example: two Floorplan items end with PNG, JPG, MFile, MZIP, DXF_NEW, DWG,
                // Floorplan, PDF and, from the final step, DXF_OLD.
                exportFlags |= ExportFormat.DXF_NEW | ExportFormat.DWG | ExportFormat.Floorplan | ExportFormat.PDF;
            }

            // EV DRAW OR TRACE MEASUREMENT
            if (Parameter?.All(x =>
                x.Measurement?.Mode is MeasurementMode.Draw3D
                    or MeasurementMode.Trace
                    or MeasurementMode.MultiPath
                    or MeasurementMode.Object) is true)
            {
                // Trace, MultiPath and Object also match the 2D block below, so those modes
                // collect flags from both blocks.
                exportFlags |= ExportFormat.DXF_NEW | ExportFormat.DWG;
            }

            // EV CAN ONLY EXPORT P2P IN A PDF
            if (FeatureToggle.CanExportP2PToPDF && Parameter?.All(x => x.Measurement?.Mode is MeasurementMode.Object) is true)
                exportFlags |= ExportFormat.PDF;

            // DXF (NEW) POINTS ARE THE SAME AS 2D
            if (Parameter?.All(x => x.Measurement?.Mode is MeasurementMode.Circle or MeasurementMode.Arc) is true)
                exportFlags |= ExportFormat.DXF_NEW | ExportFormat.Arc | ExportFormat._2D;

            // EV 2D MEASUREMENT
            if (Parameter?.All(x =>
                    x.Measurement?.Mode is MeasurementMode.Draw2D
                        or MeasurementMode.Trace
                        or MeasurementMode.MultiPath
                        or MeasurementMode.Object) is true)
            {
                // Object also matches here, so an all-Object selection gets PDF whether or not
                // FeatureToggle.CanExportP2PToPDF is set, along with DXF_NEW, _2D, CSV and SVG.
                // Example: a single Trace ends with PNG, JPG, MFile, DXF_NEW, DWG, _2D, CSV, SVG,
                // PDF and DXF_OLD.
                exportFlags |= ExportFormat.DXF_NEW | ExportFormat._2D;
                exportFlags |= ExportFormat.CSV;
                exportFlags |= ExportFormat.SVG;
                exportFlags |= ExportFormat.PDF;
            }

            // Every set holding DXF_NEW gains DXF_OLD. A lone Circle therefore ends with PNG, JPG,
            // MFile, DXF_NEW, Arc, _2D and DXF_OLD but no DWG, so CAD is refused for it.
            if (exportFlags.HasFlag(ExportFormat.DXF_NEW))
                exportFlags |= ExportFormat.DXF_OLD;

            ExportFlags = exportFlags;
        }

        /// <summary>
        /// Commands are built lazily on first read and cached, so repeated bindings share one
        /// instance.
        /// </summary>
        public IMvxAsyncCommand IntegrationsCommand
            => _integrationsCommand ?? (_integrationsCommand = new MvxAsyncCommand(OnIntegrations));

        private async Task OnIntegrations()
        {
            await _browserService.OpenBrowser(SolsaVel.Core.Services.BrowserService.IntegrationsUrl);
        }

        /// <summary>
        /// Handles only replies from SettingsListViewModel whose ListParameters list MSRFormat,
        /// which is the list opened by OnExportMSR. Anything else is ignored.
        /// </summary>
        protected override async Task OnResultReturned(Messages.ViewModelResultMessage message)
        {
            if (message.IsFrom<SettingsListViewModel>())
            {
                var parameters = message.GetParameters<ListParameters>();
                if (parameters?.ListItemEnumType == typeof(MSRFormat))
                {
                    // Listening is switched off before the value is read, so a value other than
                    // MFILE or MZIP leaves the screen open and deaf to replies until
                    // ExportMSRCommand is used again.
                    StopListeningForReturnResults();

                    var msrFormat = message.GetResult<MSRFormat>();
                    switch (msrFormat)
                    {
                        case MSRFormat.MFILE:
                            await CloseWithResult(new ExportFormatResult(ExportFormat.MFile));
                            break;
                        case MSRFormat.MZIP:
                            await CloseWithResult(new ExportFormatResult(ExportFormat.MZIP));
                            break;
                    }
                }
            }
        }

        public IMvxAsyncCommand ExportPDFCommand
            => _exportPDFCommand ?? (_exportPDFCommand = new MvxAsyncCommand(OnExportPDF));

        private async Task OnExportPDF()
        {
            // Without the PDF flag, the information dialog replaces navigation; "PDF" is formatted
            // into both the title and the subtitle strings.
            if (!ExportFlags.HasFlag(ExportFormat.PDF))
            {
                await ShowDisabledDialog(string.Format(Localisation.Export_Measurement_Disabled_Dialog_Title, "PDF"),
                    string.Format(Localisation.Export_Measurement_Disabled_Dialog_Subtitle, "PDF"));
                return;
            }

             // The configuration screen receives the whole flag set and the same list instance as
             // this screen.
             await NavigationService.Navigate<ConfigurePdfViewModel, (ExportFormat, List<ExportParameters>)>((ExportFlags,  Parameter));
        }

        public IMvxAsyncCommand ExportCADCommand
            => _exportCADCommand ?? (_exportCADCommand = new MvxAsyncCommand(OnExportCAD));

        private async Task OnExportCAD()
        {
            // CAD requires both DXF_NEW and DWG. Circle, Arc and Draw2D-only selections get
            // DXF_NEW without DWG and so see the dialog.
            if (!ExportFlags.HasFlag(ExportFormat.DXF_NEW) || !ExportFlags.HasFlag(ExportFormat.DWG))
            {
                await ShowDisabledDialog(string.Format(Localisation.Export_Measurement_Disabled_Dialog_Title, "CAD"),
                    string.Format(Localisation.Export_Measurement_Disabled_Dialog_Subtitle, "CAD"));
                return;
            }

            await NavigationService.Navigate<ConfigureCADViewModel, (ExportFormat, List<ExportParameters>)>((ExportFlags,  Parameter));
        }

        public IMvxAsyncCommand ExportCSVCommand
            => _exportCSVCommand ?? (_exportCSVCommand = new MvxAsyncCommand(OnExportCSV));

        private async Task OnExportCSV()
        {
            // CSV is set only by the 2D block, so only all-Draw2D, Trace, MultiPath or Object
            // selections pass.
            if (!ExportFlags.HasFlag(ExportFormat.CSV))
            {
                await ShowDisabledDialog(string.Format(Localisation.Export_Measurement_Disabled_Dialog_Title, "CSV"),
                    string.Format(Localisation.Export_Measurement_Disabled_Dialog_Subtitle, "CSV"));
                return;
            }

            await NavigationService.Navigate<ConfigureCSVViewModel, (ExportFormat, List<ExportParameters>)>((ExportFlags,  Parameter));
        }

        public IMvxAsyncCommand ExportIMGCommand
            => _exportIMGCommand ?? (_exportIMGCommand = new MvxAsyncCommand(OnExportIMG));

        private async Task OnExportIMG()
        {
            // Image export skips the flag check because PNG and JPG are present for any non-empty
            // selection.
            await NavigationService.Navigate<ConfigureImageViewModel, (ExportFormat, List<ExportParameters>)>((ExportFlags,  Parameter));
        }

        public IMvxAsyncCommand ExportMSRCommand
            => _exportMSRCommand ?? (_exportMSRCommand = new MvxAsyncCommand(OnExportMSR));

        private async Task OnExportMSR()
        {
            // Several files open a list of MSRFormat values with None hidden; a single file closes
            // at once with MFile.
            if (Parameter.Count > 1)
            {
                // Listening begins before navigating so that the list's reply reaches
                // OnResultReturned.
                StartListeningForReturnResults();
                ListParameters listParameters = new(
                    Localisation.Export_Types_MSR_Title,
                    typeof(MSRFormat));
                listParameters.WithIsVisible(item => !Equals(item, MSRFormat.None));
                await NavigationService.Navigate<SettingsListViewModel, ListParameters>(listParameters);
            }
            else
            {
                await CloseWithResult(new ExportFormatResult(ExportFormat.MFile));
            }
        }

        private Task ShowDisabledDialog(string title, string message)
        {
            // All disabled-format dialogs use SupportCategory.Export.
            return _dialogService.ShowInformationDialog(title, message, SupportCategory.Export);
        }
    }
}
