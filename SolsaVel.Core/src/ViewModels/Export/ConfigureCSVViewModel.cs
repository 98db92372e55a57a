/*
 * Runs the screen where the user picks which fields and options go into a CSV export, then starts
 * that export. Initialize builds a list of switch items. Each item reads one flag from
 * ConfigureCSVSettings through a getter lambda and is bound to a command that flips that flag.
 * After every flip, ReloadSettings makes all items read their getters again, so the switches show
 * the stored values. The export button publishes an ExportStartMessage carrying the navigation
 * parameter's export list, then changes presentation back to a view model type taken from that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Presenters.Hints;

namespace SolsaVel.Core.ViewModels.Export
{
    /// <summary>
    /// The navigation parameter is a tuple. Only Item2, the list of ExportParameters, is read here,
    /// and it may be null or empty.
    /// </summary>
    public class ConfigureCSVViewModel : BaseViewModel<(ExportFormat, List<ExportParameters>)>
    {
        private readonly IMvxMessenger _messengerService;

        protected override bool CloseOnRestoreFromProcessDeath => true;

        private string _title = null!;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Starts empty. Initialize appends the switch items to this existing instance rather than
        /// assigning a new collection.
        /// </summary>
        private BravodexObservableCollection<BaseSettingsItem> _settings = new();
        public BravodexObservableCollection<BaseSettingsItem> Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        /// <summary>
        /// Each command is created on first read with ??= and then reused, so the switch items
        /// built in Initialize hold the same instance a view binding would get.
        /// </summary>
        private IMvxAsyncCommand? _mainButtonCommand;
        public IMvxAsyncCommand MainButtonCommand
            => _mainButtonCommand ??= new MvxAsyncCommand(OnExportCommand);

        private IMvxCommand? _pathNumCommand;
        public IMvxCommand PathNumCommand
            => _pathNumCommand ??= new MvxCommand(OnPathNumCommand);

        private IMvxCommand? _pointNumCommand;
        public IMvxCommand PointNumCommand
            => _pointNumCommand ??= new MvxCommand(OnPointNumCommand);

        private IMvxCommand? _pathTypeCommand;
        public IMvxCommand PathTypeCommand
            => _pathTypeCommand ??= new MvxCommand(OnPathTypeCommand);

        private IMvxCommand? _pointLabelCommand;
        public IMvxCommand PointLabelCommand
            => _pointLabelCommand ??= new MvxCommand(OnPointLabelCommand);

        private IMvxCommand? _pointTypeCommand;
        public IMvxCommand PointTypeCommand
            => _pointTypeCommand ??= new MvxCommand(OnPointTypeCommand);

        private IMvxCommand? _layerNameCommand;
        public IMvxCommand LayerNameCommand
            => _layerNameCommand ??= new MvxCommand(OnLayerNameCommand);

        private IMvxCommand? _layerNumCommand;
        public IMvxCommand LayerNumCommand
            => _layerNumCommand ??= new MvxCommand(OnLayerNumCommand);

        private IMvxCommand? _columnHeadingCommand;
        public IMvxCommand ColumnHeadingCommand
            => _columnHeadingCommand ??= new MvxCommand(OnColumnHeadingCommand);

        private IMvxCommand? _areaCommand;
        public IMvxCommand AreaCommand
            => _areaCommand ??= new MvxCommand(OnAreaCommand);

        private IMvxCommand? _ignorePointsCommand;
        public IMvxCommand IgnorePointsCommand
            => _ignorePointsCommand ??= new MvxCommand(OnIgnorePointsCommand);

        private IMvxCommand? _useLocalFormatCommand;
        public IMvxCommand UseLocalFormatCommand
            => _useLocalFormatCommand ??= new MvxCommand(OnUseLocalFormatCommand);

        /// <summary>
        /// Unlike the other toggle commands, this one is not passed to any switch item built in
        /// Initialize.
        /// </summary>
        private IMvxCommand? _showInternalDataCommand;
        public IMvxCommand ShowInternalDataCommand
            => _showInternalDataCommand ??= new MvxCommand(OnShowInternalDataCommand);

        public ConfigureCSVViewModel(IMvxMessenger messengerService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _messengerService = messengerService;
        }

        public override async Task Initialize()
        {
            Title = Localisation.Export_Measurement_Configure_CSV_Title;

            // The order of this list is the order the items are added to Settings. Each item gets
            // a title, null, a getter lambda for its flag, its toggle command and true. The
            // lambdas read ConfigureCSVSettings on every call, so a reload shows the current
            // stored value rather than the value at construction.
            var settings = new List<BaseSettingsItem>
            {
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Column_Heading_Title, null,
                    () => ConfigureCSVSettings.IncludeColumnHeading, ColumnHeadingCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Area_Title, null,
                    () => ConfigureCSVSettings.IncludeArea, AreaCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Layer_Name_Title, null,
                    () => ConfigureCSVSettings.IncludeLayerName, LayerNameCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Layer_Num_Title, null,
                    () => ConfigureCSVSettings.IncludeLayerNum, LayerNumCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Path_Type_Title, null,
                    () => ConfigureCSVSettings.IncludePathType, PathTypeCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Path_Num_Title, null,
                    () => ConfigureCSVSettings.IncludePathNum, PathNumCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Point_Num_Title, null,
                    () => ConfigureCSVSettings.IncludePointNum, PointNumCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Point_Type_Title, null,
                    () => ConfigureCSVSettings.IncludePointType, PointTypeCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Point_Label_Title, null,
                    () => ConfigureCSVSettings.IncludePointLabel, PointLabelCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Ignore_Points_Title, null,
                    () => ConfigureCSVSettings.IncludeIgnorePoints, IgnorePointsCommand, true),
                new SettingsItemSwitch(Localisation.Export_Measurement_Configure_CSV_Local_Format_Title, null,
                    () => ConfigureCSVSettings.UseLocalFormat, UseLocalFormatCommand, true),
            };

            // Appends to the collection instead of replacing it, so Settings keeps the same
            // instance.
            Settings.AddRange(settings);

            await base.Initialize();

            // Runs after base.Initialize so every switch starts from the stored flag values.
            ReloadSettings();
        }

        /// <summary>
        /// Asks every item, not just the one that changed, to re-read its getter. This way every
        /// switch matches ConfigureCSVSettings after any toggle.
        /// </summary>
        private void ReloadSettings()
        {
            foreach (var setting in Settings)
                setting.ReloadData();
        }

        private Task OnExportCommand()
        {
            // Uses the Sender of the first export parameter as the presentation target. If Item2
            // is null or empty, or the first Sender is null, the ?. and ?? chain falls back to
            // typeof(MeasurementModeViewModel).
            var sender = Parameter.Item2?.FirstOrDefault()?.Sender ?? typeof(MeasurementModeViewModel);

            // Publishes before changing presentation. The result always names ExportFormat.CSV,
            // whatever Item1 holds, and passes Item2 exactly as received, null included.
            _messengerService.Publish(new ExportStartMessage(this, new ExportFormatResult(ExportFormat.CSV), Parameter.Item2));

            // Returns the ChangePresentation task, so the async command completes only when that
            // call's task does.
            return NavigationService.ChangePresentation(new MvxPopPresentationHint(sender, true));
        }

        /// <summary>
        /// Each toggle handler follows the same two steps: negate one stored flag, then reload the
        /// items so its switch shows the new value. For example, if IncludePointNum is true, one
        /// call stores false and the point-number switch reads false on reload.
        /// </summary>
        private void OnPointNumCommand()
        {
            ConfigureCSVSettings.IncludePointNum = !ConfigureCSVSettings.IncludePointNum;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludePathNum and refreshes the switches.
        /// </summary>
        private void OnPathNumCommand()
        {
            ConfigureCSVSettings.IncludePathNum = !ConfigureCSVSettings.IncludePathNum;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludePathType and refreshes the switches.
        /// </summary>
        private void OnPathTypeCommand()
        {
            ConfigureCSVSettings.IncludePathType = !ConfigureCSVSettings.IncludePathType;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludePointLabel and refreshes the switches.
        /// </summary>
        private void OnPointLabelCommand()
        {
            ConfigureCSVSettings.IncludePointLabel = !ConfigureCSVSettings.IncludePointLabel;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludePointType and refreshes the switches.
        /// </summary>
        private void OnPointTypeCommand()
        {
            ConfigureCSVSettings.IncludePointType = !ConfigureCSVSettings.IncludePointType;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludeLayerName and refreshes the switches.
        /// </summary>
        private void OnLayerNameCommand()
        {
            ConfigureCSVSettings.IncludeLayerName = !ConfigureCSVSettings.IncludeLayerName;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludeLayerNum and refreshes the switches.
        /// </summary>
        private void OnLayerNumCommand()
        {
            ConfigureCSVSettings.IncludeLayerNum = !ConfigureCSVSettings.IncludeLayerNum;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludeColumnHeading and refreshes the switches.
        /// </summary>
        private void OnColumnHeadingCommand()
        {
            ConfigureCSVSettings.IncludeColumnHeading = !ConfigureCSVSettings.IncludeColumnHeading;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludeArea and refreshes the switches.
        /// </summary>
        private void OnAreaCommand()
        {
            ConfigureCSVSettings.IncludeArea = !ConfigureCSVSettings.IncludeArea;
            ReloadSettings();
        }

        /// <summary>
        /// Flips IncludeIgnorePoints and refreshes the switches.
        /// </summary>
        private void OnIgnorePointsCommand()
        {
            ConfigureCSVSettings.IncludeIgnorePoints = !ConfigureCSVSettings.IncludeIgnorePoints;
            ReloadSettings();
        }

        /// <summary>
        /// Flips UseLocalFormat and refreshes the switches.
        /// </summary>
        private void OnUseLocalFormatCommand()
        {
            ConfigureCSVSettings.UseLocalFormat = !ConfigureCSVSettings.UseLocalFormat;
            ReloadSettings();
        }

        /// <summary>
        /// Flips ShowInternalData. The reload refreshes every item, but none of the getters built
        /// in Initialize reads this flag.
        /// </summary>
        private void OnShowInternalDataCommand()
        {
            ConfigureCSVSettings.ShowInternalData = !ConfigureCSVSettings.ShowInternalData;
            ReloadSettings();
        }
    }
}
