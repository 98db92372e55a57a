/*
 * Lets the user choose how a picked CSV file of points should be read (file unit, decimal
 * separator, app unit, tolerance radius and point relativism), then parses the file into Target
 * objects. Each choice is written straight into MeasuringUnitsSettings, mirrored in a localized
 * text property for the view, and logged to analytics. The legacy commands offer the same choices
 * through pickers when not on iOS 14 or later. OnContinue reads those settings and parses the file
 * on a background task, trying several delimiters. It then navigates to the error page with the
 * column count and any non-numeric cell, or to the file-creation page with the targets.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Globalization;
using Microsoft.Maui.Storage;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    /// <summary>
    /// The navigation parameter is the picked file: it supplies FileName, and OnContinue reopens it
    /// for every parsing pass.
    /// </summary>
    public class ProcessCsvViewModel : BaseViewModel<FileResult>
    {
        #region ReadOnly Fields

        private readonly IBrowserService _browserService;
        private readonly IAnalyticsService _analyticsService;

        #endregion

        #region Private Fields

        private string _csvUnitText;
        private string _separatorText;
        private string _appUnitText;
        /// <summary>
        /// Tolerance starts at Medium, which RadiusString shows as 5 cm when the app unit is Metres
        /// and as 2" when it is Feet.
        /// </summary>
        private const RadiusSize _radiusDefault = RadiusSize.Medium;
        private RadiusSize _radiusValue = _radiusDefault;
        /// <summary>
        /// Stays null until SetRelativism assigns it; until then RelativismString converts the
        /// stored setting on every read.
        /// </summary>
        private string _relativismString;
        private bool _processingfile = false;

        #endregion

        #region ReadOnly Fields

        private readonly EnumStringConverter _converter = new();

        #endregion

        #region Constructors

        public ProcessCsvViewModel(IBrowserService browserService, IMvxNavigationService navigationService, IAnalyticsService analyticsService) : base(navigationService)
        {
            _browserService = browserService;
            _analyticsService = analyticsService;
        }

        #endregion

        #region Internal Properties

        protected override bool CloseOnRestoreFromProcessDeath => true;

        public string Title => Localisation.Setting_Out_Csv_Import_File_Config_Title;

        public string CSVUnitText
        {
            get => _csvUnitText;
            set => SetProperty(ref _csvUnitText, value);
        }

        public string SeparatorText
        {
            get => _separatorText;
            set => SetProperty(ref _separatorText, value);
        }

        public string AppUnitText
        {
            get => _appUnitText;
            set => SetProperty(ref _appUnitText, value);
        }

        public RadiusSize RadiusSize
        {
            get => _radiusValue;
            set
            {
                // SetProperty returns true only when the value actually changed, so RadiusString
                // is re-announced only on a real change.
                if (SetProperty(ref _radiusValue, value))
                    RaisePropertyChanged(nameof(RadiusString));
            }
        }

        public string RadiusString
        {
            get
            {
                // Uses the app unit, not the CSV unit: Small in Metres gives 2.5, shown as "2.5
                // cm", and Small in Feet gives 1, shown as 1". Float ToString follows the current
                // culture, so a comma culture shows "2,5 cm".
                string radius = SettingOutConversionHelper.RadiusSizeToConvertedFloat(RadiusSize, MeasuringUnitsSettings.SettingOutAppUnitSelection).ToString();
                return MeasuringUnitsSettings.SettingOutAppUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? radius + " cm" :
                    radius + "\"";
            }
        }

        public string RelativismString
        {
            // Falls back to the display text of the stored relativism setting until a value has
            // been set here.
            get => _relativismString ?? _converter.Convert(MeasuringUnitsSettings.SettingOutPointRelativism, default);
            set => SetProperty(ref _relativismString, value);
        }

        public string FileName => Parameter.FileName;

        public bool ProcessingFile
        {
            get => _processingfile;
            set => SetProperty(ref _processingfile, value);
        }
        #endregion

        #region Commands

        private IMvxAsyncCommand _helpCommand;
        /// <summary>
        /// Each command is created on first access and then reused, so the view always binds to the
        /// same instance.
        /// </summary>
        public IMvxAsyncCommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);

        private IMvxCommand _legacyCSVUnitSelectionCommand;
        public IMvxCommand LegacyCSVUnitSelectionCommand => _legacyCSVUnitSelectionCommand ??= new MvxAsyncCommand(OnLegacyCSVUnitSelectionCommand);

        private IMvxCommand _legacySeparatorSelectionCommand;
        public IMvxCommand LegacySeparatorSelectionCommand => _legacySeparatorSelectionCommand ??= new MvxAsyncCommand(OnLegacySeparatorSelectionCommand);

        private IMvxCommand _legacyAppUnitSelectionCommand;
        public IMvxCommand LegacyAppUnitSelectionCommand => _legacyAppUnitSelectionCommand ??= new MvxAsyncCommand(OnLegacyAppUnitSelectionCommand);

        private IMvxAsyncCommand _legacyToleranceSelectionCommand;
        public IMvxAsyncCommand LegacyToleranceSelectionCommand => _legacyToleranceSelectionCommand ??= new MvxAsyncCommand(OnLegacyToleranceSelectionCommand);

        private IMvxAsyncCommand _legacyRelativismSelectionCommand;
        public IMvxAsyncCommand LegacyRelativismSelectionCommand => _legacyRelativismSelectionCommand ??= new MvxAsyncCommand(OnLegacyRelativismSelectionCommand);

        private IMvxAsyncCommand _continueCommand;
        public IMvxAsyncCommand ContinueCommand => _continueCommand ??= new MvxAsyncCommand(OnContinue);

        #endregion

        #region Apple Menu Selection

        public override void ViewAppearing()
        {
            // Refreshes the three texts from the stored settings each time the view appears, so
            // they match any settings changed since the last visit. ProcessingFile is re-announced
            // so the view picks up its current value.
            base.ViewAppearing();
            CSVUnitText = MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
            SeparatorText = MeasuringUnitsSettings.SettingOutSeparatorSelection == MeasuringUnitsSettings.SettingOutSeparator.Decimal ? Localisation.Decimal : Localisation.Comma;
            AppUnitText = MeasuringUnitsSettings.SettingOutAppUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
            RaisePropertyChanged(() => ProcessingFile);
        }
        /// <summary>
        /// Stores the CSV unit first, then updates the text and logs the choice. The unit only
        /// matters later, when OnContinue converts coordinates given in feet to metres.
        /// </summary>
        public void SetCSVUnitSelection(MeasuringUnitsSettings.SettingOutUnits unit)
        {
            MeasuringUnitsSettings.SettingOutCadUnitSelection = unit;
            CSVUnitText = unit == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
            _analyticsService.Track(AnalyticsConstants.UserEvents.CSVUnitSelectionChanged,
                (AnalyticsConstants.Properties.Units, unit.ToString()));
        }

        public void SetSeparatorSelection(MeasuringUnitsSettings.SettingOutSeparator separator)
        {
            MeasuringUnitsSettings.SettingOutSeparatorSelection = separator;
            SeparatorText = separator == MeasuringUnitsSettings.SettingOutSeparator.Decimal ? Localisation.Decimal : Localisation.Comma;
            _analyticsService.Track(AnalyticsConstants.UserEvents.SeparatorSelectionChanged,
                (AnalyticsConstants.Properties.Separator, separator.ToString()));
        }

        /// <summary>
        /// The app unit also changes the number and the suffix in RadiusString, so that property is
        /// re-announced along with the text.
        /// </summary>
        public void SetAppUnitSelection(MeasuringUnitsSettings.SettingOutUnits unit)
        {
            MeasuringUnitsSettings.SettingOutAppUnitSelection = unit;
            AppUnitText = unit == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
            RaisePropertyChanged(() => RadiusString);
            _analyticsService.Track(AnalyticsConstants.UserEvents.AppUnitSelectionChanged,
                (AnalyticsConstants.Properties.Units, unit.ToString()));
        }

        /// <summary>
        /// Stores the setting and sets RelativismString explicitly, so the fallback in its getter
        /// is no longer used.
        /// </summary>
        public void SetRelativism(MeasuringUnitsSettings.SettingOutRelativism origin)
        {
            MeasuringUnitsSettings.SettingOutPointRelativism = origin;
            RelativismString = _converter.Convert(origin, default);
            _analyticsService.Track(AnalyticsConstants.UserEvents.RelativeToChanged,
                (AnalyticsConstants.Properties.RelativeTo, origin.ToString()));
        }

        /// <summary>
        /// Goes through the RadiusSize setter so RadiusString is refreshed; OnContinue later stamps
        /// this preset onto every parsed target.
        /// </summary>
        public void SetTolerance(RadiusSize size)
        {
            RadiusSize = size;
            _analyticsService.Track(AnalyticsConstants.UserEvents.ToleranceChanged,
                (AnalyticsConstants.Properties.Tolerance, size.ToString()));
        }
        #endregion

        private Task OnHelp() => _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);

        private async Task OnContinue()
        {
            // Marks the screen busy before parsing starts; the flag is cleared once both the
            // parsing and the minimum delay have finished.
            ProcessingFile = true;
            await RaisePropertyChanged(Title);
            // columnCount keeps the widest row seen across failed delimiter attempts and returns to 2
            // when a pass succeeds. Any value other than 2 at the end leads to the error page.
            int columnCount = 2; // Default count before issue
            (int row, string column)? nonNumericError = null;

            // Filled by the background task and read only after it finishes. Each failed delimiter
            // pass and each exception empties it, so an empty list means no usable data.
            List<Target> targets = new List<Target>();

            // Render UI before blocking with processing
            Task minWait = Task.Delay(2000);
            // minWait keeps the busy state visible for at least two seconds even for tiny files,
            // while Task.Run moves the parsing off the calling thread. columnCount,
            // nonNumericError and targets are captured here and read after both tasks end.
            Task processFile = Task.Run(async () => 
            {
                int currentTargetNumber = 0;
                try
                {
                    // CSV file can be comma, semicolon, or pipe delimited
                    // Run through a predefined set of delimiter options
                    string[] deliminators = new[] { ";", ",", "|" };

                    // Create the correct culture and selected radius size resource
                    var cultureInfo = MeasuringUnitsSettings.SettingOutSeparatorSelection == MeasuringUnitsSettings.SettingOutSeparator.Decimal ? CultureInfo.InvariantCulture : CultureInfo.CreateSpecificCulture("fr-FR");

                    // Try each option until one succeeds (columns = 2)
                    foreach (String deliminator in deliminators)
                    {
                        // Ends up true only when every row was read with exactly two fields. An
                        // empty file never enters the loop, so every pass fails.
                        bool success = false;

                        // The Decimal setting selects the invariant culture (1.5), and Comma
                        // selects fr-FR (1,5); this decides how numeric fields convert. There is
                        // no header, so the first line is data. With DetectColumnCountChanges,
                        // CsvHelper raises an error when a row's field count differs from the row
                        // before, and that ends all passes in the general catch below.
                        var config = new CsvConfiguration(cultureInfo)
                        {
                            HasHeaderRecord = false,
                            Delimiter = deliminator,
                            DetectColumnCountChanges = true,
                        };
                        // The file is reopened for every delimiter because each pass must read
                        // from the start; the stream, reader and CsvReader are disposed when the
                        // pass ends.
                        await using var stream = await Parameter.OpenReadAsync();
                        using (var reader = new StreamReader(stream))
                        using (var csv = new CsvReader(reader, config))
                        {
                            // The registered class map tells GetRecord which fields fill which
                            // Target members.
                            csv.Context.RegisterClassMap<TargetCSVInformationMap>();
                            while (await csv.ReadAsync())
                            {
                                success = csv.ColumnCount == 2;
                                // Example: a three-column comma file gives 1 field on the ";"
                                // pass, 3 on the "," pass and 1 on the "|" pass, leaving
                                // columnCount at 3. A two-column comma file fails on ";" with 1
                                // field and succeeds on ",".
                                if (!success) { columnCount = Math.Max(columnCount, csv.ColumnCount); break; } // Evaluated columns = columns read earlier

                                // Here we create a valid target that conforms to the setting out app, regardless of the
                                // the settings out app's unit selection.
                                var target = csv.GetRecord<Target>();

                                // If we were given a target in feet (as per the iOS version), convert it to metres as per app default
                                if (MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Feet)
                                {
                                    // Example: 10 feet becomes 10 / 3.281 ≈ 3.048 metres; input
                                    // already in metres is kept as is.
                                    target.X = SettingOutConversionHelper.FeetToMeters(target.X);
                                    target.Y = SettingOutConversionHelper.FeetToMeters(target.Y);
                                }

                                // The app unit will be the default then. Setting out measurements are in the parent app model's units.
                                target.Unit = MeasuringUnitsSettings.SettingOutAppUnitSelection;

                                // The radii are from the tolerance slider here, and then all targets will end up using the radius
                                // that refers to this model's parent app unit selection.
                                target.RadiusSize = RadiusSize;

                                targets?.Add(target);
                            }
                        }

                        // The first delimiter that reads every row as two fields wins, and the
                        // remaining delimiters are not tried.
                        if (success) { columnCount = 2; break; }

                        // Rows added before a failing row are dropped, so the next delimiter
                        // starts with an empty list.
                        targets?.Clear();
                    }
                }
                catch (TypeConverterException tCe)
                {
                    // CsvHelper raises this when a field cannot be converted to the mapped
                    // member's type, such as letters in a coordinate. The member's name is kept
                    // for the error page.
                    var columnName = tCe.MemberMapData.Member.Name;
                    nonNumericError = (currentTargetNumber, columnName);
                    
                    Logger.Singleton.Error(nameof(ProcessCsvViewModel), $"Non numeric character found at {columnName}, {currentTargetNumber}");
                    // Ends all remaining passes; the empty list together with nonNumericError
                    // routes to the error page.
                    targets?.Clear();
                }
                catch (Exception e)
                {
                    // Any other failure, including a file that cannot be opened, is logged and
                    // counted in analytics, and leaves the list empty.
                    Logger.Singleton.Error(nameof(ProcessCsvViewModel), "Error parsing CSV file, " + e.Message);
                    Logger.Singleton.LogSilentException(e);
                    targets?.Clear();
                    _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVErrorGeneral);
                }
            });

            // Continues only when both the parsing and the two-second delay have completed.
            await Task.WhenAll(minWait, processFile);
            _processingfile = false;

            // Evaluate if the CSV file fits criteria: 2 columns, with all values being numeric
            if (columnCount != 2 || nonNumericError != null || targets == null || !targets.Any())
            {
                // Taken when the widest row was not two fields, a field was not numeric, or no
                // rows were read. An empty or one-column file leaves columnCount at 2 but no
                // targets.
                CsvContentsErrorParameter errorParam = new(columnCount, nonNumericError);
                await NavigationService.Navigate<SettingOutErrorViewModel, SettingOutErrorParameter>(errorParam);
                return;
            }

            // A successful import carries the parsed targets and the Import creation path;
            // SettingOutModel is left unset here.
            SettingOutCreateFileParameter param = new()
            {
                FileName = Parameter.FileName,
                Targets = targets,
                Origin = SettingOutModel.CreationPath.Import
            };

            // Logs the localized unit and separator texts that the file was read with.
            _analyticsService.Track(AnalyticsConstants.UserEvents.ConfirmedCSVDataFormat,
                new(AnalyticsConstants.Properties.Units, CSVUnitText),
                new(AnalyticsConstants.Properties.Separator, SeparatorText));

            await NavigationService.Navigate<SettingOutCreateFileViewModel, SettingOutCreateFileParameter>(param);
        }

        private async Task OnLegacyCSVUnitSelectionCommand()
        {
            // Returns at once on iOS 14 or later; on other platforms and older iOS the choice is
            // made through a picker.
            if (OperatingSystem.IsIOSVersionAtLeast(14)) return;

            string picked = await DialogService.ShowPicker<string>(
                Localisation.Common_Unit,
                string.Empty,
                new List<string> { Localisation.Meters, Localisation.Feet },
                MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet,
                s => s);

            // The picked text is compared with the same localized labels, and any other result
            // changes nothing. Picking the current value still stores it again and logs another
            // event.
            if (picked == Localisation.Meters)
            {
                SetCSVUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Metres);
            }
            else if (picked == Localisation.Feet)
            {
                SetCSVUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Feet);
            }
        }
        
        private async Task OnLegacyToleranceSelectionCommand()
        {
            if (OperatingSystem.IsIOSVersionAtLeast(14)) return;

            // The labels follow the CSV unit, not the app unit: inches for Feet and centimetres
            // for Metres.
            var options = MeasuringUnitsSettings.SettingOutCadUnitSelection != MeasuringUnitsSettings.SettingOutUnits.Metres ? new List<string>(3)
                {
                    Localisation.Setting_Out_Create_Tolerance_Menu_1_inch,
                    Localisation.Setting_Out_Create_Tolerance_Menu_2_inch,
                    Localisation.Setting_Out_Create_Tolerance_Menu_4_inch
                } : new List<string>(3)
                {
                    Localisation.Setting_Out_Create_Tolerance_Menu_2_5_cm,
                    Localisation.Setting_Out_Create_Tolerance_Menu_5_cm,
                    Localisation.Setting_Out_Create_Tolerance_Menu_10_cm
                };

            // Preselects the label for the current preset: Small maps to the first, Medium to the
            // second, and Large or None to the third.
            string picked = await DialogService.ShowPicker(
                Localisation.Setting_Out_Create_Tolerance,
                string.Empty,
                options,
                RadiusSize switch
                {
                    RadiusSize.Small => options[0],
                    RadiusSize.Medium => options[1],
                    _ => options[2]
                },
                s => s);

            // Both label sets are checked, so the pick maps to the same preset whichever list was
            // shown; for example, 2.5 cm and 1 inch both give Small.
            if (picked == Localisation.Setting_Out_Create_Tolerance_Menu_2_5_cm || picked == Localisation.Setting_Out_Create_Tolerance_Menu_1_inch)
            {
                SetTolerance(RadiusSize.Small);
            }
            else if (picked == Localisation.Setting_Out_Create_Tolerance_Menu_5_cm || picked == Localisation.Setting_Out_Create_Tolerance_Menu_2_inch)
            {
                SetTolerance(RadiusSize.Medium);
            }
            else if (picked == Localisation.Setting_Out_Create_Tolerance_Menu_10_cm || picked == Localisation.Setting_Out_Create_Tolerance_Menu_4_inch)
            {
                SetTolerance(RadiusSize.Large);
            }
        }

        private async Task OnLegacySeparatorSelectionCommand()
        {
            if (OperatingSystem.IsIOSVersionAtLeast(14)) return;

            string picked = await DialogService.ShowPicker<string>(
                Localisation.Setting_Out_Create_Position,
                string.Empty,
                new List<string> { Localisation.Decimal, Localisation.Comma },
                MeasuringUnitsSettings.SettingOutSeparatorSelection == MeasuringUnitsSettings.SettingOutSeparator.Decimal ? Localisation.Decimal : Localisation.Comma,
                s => s);

            // Decimal and Comma map to the invariant and fr-FR cultures when OnContinue parses
            // numbers.
            if (picked == Localisation.Decimal)
            {
                SetSeparatorSelection(MeasuringUnitsSettings.SettingOutSeparator.Decimal);
            }
            else if (picked == Localisation.Comma)
            {
                SetSeparatorSelection(MeasuringUnitsSettings.SettingOutSeparator.Comma);
            }
        }

        private async Task OnLegacyAppUnitSelectionCommand()
        {
            if (OperatingSystem.IsIOSVersionAtLeast(14)) return;

            string picked = await DialogService.ShowPicker<string>(
                Localisation.Common_Unit,
                string.Empty,
                new List<string> { Localisation.Meters, Localisation.Feet },
                MeasuringUnitsSettings.SettingOutAppUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet,
                s => s);

            // This choice sets each target's Unit and the unit RadiusString is shown in.
            if (picked == Localisation.Meters)
            {
                SetAppUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Metres);
            }
            else if (picked == Localisation.Feet)
            {
                SetAppUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Feet);
            }
        }

        private async Task OnLegacyRelativismSelectionCommand()
        {
            if (OperatingSystem.IsIOSVersionAtLeast(14)) return;

            // Preselects Origin only when that is the stored setting; any other value preselects
            // Relative.
            string picked = await DialogService.ShowPicker<string>(
                Localisation.Setting_Out_Create_Show_Numbers,
                string.Empty,
                new List<string> { Localisation.Setting_Out_ViewMode_Origin, Localisation.Setting_Out_ViewMode_Relative },
                MeasuringUnitsSettings.SettingOutPointRelativism == MeasuringUnitsSettings.SettingOutRelativism.Origin ? Localisation.Setting_Out_ViewMode_Origin : Localisation.Setting_Out_ViewMode_Relative,
                s => s);

            if (picked == Localisation.Setting_Out_ViewMode_Origin)
            {
                SetRelativism(MeasuringUnitsSettings.SettingOutRelativism.Origin);
            }
            else if (picked == Localisation.Setting_Out_ViewMode_Relative)
            {
                SetRelativism(MeasuringUnitsSettings.SettingOutRelativism.Relative);
            }
        }
    }
}
