/*
 * Keeps an editable list of setting-out coordinate targets and turns it into a SettingOutModel for
 * preview. Prepare seeds the list from its parameter and, when the passed model is in Relative
 * mode, rewrites each point as an offset from the one before it; RawTargets undoes that with
 * running sums whenever data leaves this screen. Adding and editing both navigate to
 * AddCoordinateViewModel, and the target that comes back is placed, re-united and renumbered in
 * OnResultReturned. Relativism and unit choice live in the static MeasuringUnitsSettings, which
 * this view model reads and writes, so they carry over to other screens. Preview either builds a
 * new model or updates the one passed in, then navigates to SettingOutDataImportedViewModel.
 */
using Microsoft.Extensions.Logging;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.CSV;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    public class SettingOutCreateFileViewModel : BaseViewModel<SettingOutCreateFileParameter>
    {
        readonly IBrowserService _browserService;
        readonly IAnalyticsService _analyticsService;
        readonly EnumStringConverter _converter;
        string _title;
        string _relativismString;
        IMvxAsyncCommand _helpCommand;
        IMvxAsyncCommand _addCommand;
        IMvxAsyncCommand _previewCommand;
        IMvxAsyncCommand<Target> _editCommand;
        IMvxCommand<Target> _deleteCommand;
        IMvxAsyncCommand _legacyRelativismSelectionCommand;
        BravodexObservableCollection<Target> _targets;
        /// <summary>
        /// Unit given to new targets and passed to the coordinate screen; it is copied into
        /// MeasuringUnitsSettings.SettingOutAppUnitSelection before each navigation and read back
        /// from there in UpdateUnits.
        /// </summary>
        MeasuringUnitsSettings.SettingOutUnits CurrentUnitSelection;

        public SettingOutCreateFileViewModel(
            IBrowserService _browserService,
            IMvxNavigationService _navigationService,
            IAnalyticsService _analyticsService) : base(_navigationService)
        {
            this._browserService = _browserService;
            this._analyticsService = _analyticsService;
            _converter = new EnumStringConverter();
            _targets = new BravodexObservableCollection<Target>();
        }

        // Override properties
        protected override bool DoesListenForReturnResults => true;
        protected override bool CloseOnRestoreFromProcessDeath => true;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string RelativismString
        {
            // Until a string has been stored through the setter (SetRelativism does this), the
            // label is converted from the global relativism setting each time it is read.
            get => _relativismString ?? _converter.Convert(MeasuringUnitsSettings.SettingOutPointRelativism, null);
            set => SetProperty(ref _relativismString, value);
        }

        public IMvxAsyncCommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);

        public IMvxAsyncCommand AddCommand => _addCommand ??= new MvxAsyncCommand(OnAdd);

        /// <summary>
        /// Can execute only while the list has targets; every list change is followed by
        /// RaiseCanExecuteChanged so bound controls query this again.
        /// </summary>
        public IMvxAsyncCommand PreviewCommand => _previewCommand ??=
            new MvxAsyncCommand(OnPreview, () => HasTargets);

        public IMvxAsyncCommand<Target> EditCommand => _editCommand ??= new MvxAsyncCommand<Target>(OnEdit);
        
        public IMvxCommand<Target> DeleteCommand => _deleteCommand ??= new MvxCommand<Target>(OnDelete);

        public IMvxAsyncCommand LegacyRelativismSelectionCommand =>
            _legacyRelativismSelectionCommand ??= new MvxAsyncCommand(OnLegacyRelativismSelectionCommand);

        Task OnHelp()
            => _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);

        public BravodexObservableCollection<Target> Targets
        {
            get => _targets;
            set
            {
                SetProperty(ref _targets, value);
            }
        }

        /// <summary>
        /// Works on copies, so the offsets shown on screen are never changed. In Relative mode each
        /// point is added to the already summed point before it, e.g. shown (2,3),(1,-1),(4,0)
        /// gives (2,3),(3,2),(7,2). In Origin mode the copies are returned unchanged.
        /// </summary>
        public List<Target> RawTargets
        {
            get
            {
                var returnValues = new List<Target>();
                returnValues.AddRange(Targets.Select(t => new Target
                {
                    X = t.X,
                    Y = t.Y,
                    Index = t.Index,
                    Radius = t.Radius,
                    RadiusSize = t.RadiusSize,
                    Unit = t.Unit
                }));
                // We need to un-relative back to origin to save
                if (MeasuringUnitsSettings.SettingOutPointRelativism == MeasuringUnitsSettings.SettingOutRelativism.Relative)
                {
                    // Starts at 1 because the first point is already absolute.
                    for (int i = 1; i < returnValues.Count; i++)
                    {
                        returnValues[i].X += returnValues[i - 1].X;
                        returnValues[i].Y += returnValues[i - 1].Y;
                    }
                }
                return returnValues;
            }
        }

        /// <summary>
        /// False when the collection is null or empty.
        /// </summary>
        public bool HasTargets => _targets?.Any() ?? false;

        /// <summary>
        /// Prepare is used to pass data to this view model.
        /// </summary>
        public override void Prepare(SettingOutCreateFileParameter parameter)
        {
            base.Prepare(parameter);

            if (parameter.Targets != null)
            {
                // The global relativism changes only when the passed model supplies a value.
                if (parameter.SettingOutModel?.PointRelativism != null)
                    MeasuringUnitsSettings.SettingOutPointRelativism = parameter.SettingOutModel.PointRelativism;

                // We need to make these relative to make our lives easier
                if(parameter.SettingOutModel?.PointRelativism == MeasuringUnitsSettings.SettingOutRelativism.Relative)
                {
                    // Runs from last to first so each subtraction still sees the previous point's
                    // absolute value: (2,3),(3,2),(7,2) becomes (2,3),(1,-1),(4,0). Going forward
                    // would subtract offsets already converted. The caller's Targets list is
                    // changed in place.
                    for (int i = parameter.Targets.Count - 1; i > 0; i--)
                    {
                        parameter.Targets[i].X -= parameter.Targets[i - 1].X;
                        parameter.Targets[i].Y -= parameter.Targets[i - 1].Y;
                    } 
                }

                // Targets
                Targets.AddRange(parameter.Targets);
                // Renumber targets based on their order
                RefreshIndexValues();
                RaisePropertyChanged(() => Targets);
                RaisePropertyChanged(() => HasTargets);
                PreviewCommand?.RaiseCanExecuteChanged();

                // Uses the first target's unit when there is one, otherwise the app-wide setting.
                CurrentUnitSelection = Targets.FirstOrDefault()?.Unit ?? MeasuringUnitsSettings.SettingOutAppUnitSelection;
                
                Title = Localisation.Setting_Out_Create_Review_Coordinates;
                return;
            }

            // Without targets the screen starts empty and the title is the one for adding
            // coordinates.
            CurrentUnitSelection = MeasuringUnitsSettings.SettingOutAppUnitSelection;
            Title = Localisation.Setting_Out_Create_Add_Coordinates;
        }

        Task OnAdd()
        {
            // Must run before navigating so the returned AddCoordinateReturn reaches
            // OnResultReturned.
            StartListeningForReturnResults();
            var target = new Target();
            target.SetUnit(CurrentUnitSelection, true);
            // A new target is numbered one past the current count, and the total includes it.
            var parameter = new AddCoordinateParameter
            {
                Target = target,
                CurrentTargetNumber = Targets.Count + 1,
                IsNewTarget = true,
                TotalTargets = Targets.Count + 1,
                SettingOutUnits = CurrentUnitSelection
            };
            MeasuringUnitsSettings.SettingOutAppUnitSelection = CurrentUnitSelection;
            return NavigationService.Navigate<AddCoordinateViewModel, AddCoordinateParameter>(parameter);
        }

        Task OnPreview()
        {
            // No model was passed, so a new one is created. Without a file name the name is built
            // from the type, the local date in dd_MMM_yyyy form and the point count.
            if (Parameter.SettingOutModel == null)
            {
                // Create a new model (create actions)
                var type = Parameter.Origin == SettingOutModel.CreationPath.Import ? "CSV" : Localisation.Setting_Out_Create_Manual_ImportType;
                var name = Parameter.FileName ?? $"{type}_{DateTime.Now:dd_MMM_yyyy}_{Targets.Count}Points";
                
                // Built from RawTargets, so in Relative mode the saved points are absolute again.
                List<SettingOutTargetPointModel> data = RawTargets.Select(x =>
                    new SettingOutTargetPointModel
                    {
                        X = x.X,
                        Y = x.Y,
                        RadiusSizePreset = x.RadiusSize,
                        Unit = x.Unit
                    }).ToList();
                var model = new SettingOutModel
                {
                    Name = name,
                    Type = type,
                    Created = DateTime.UtcNow,
                    PointData = data,
                    Origin = Parameter.Origin,
                    PointRelativism = MeasuringUnitsSettings.SettingOutPointRelativism,
                    Separator = MeasuringUnitsSettings.SettingOutSeparatorSelection,
                    UnitSelection = MeasuringUnitsSettings.SettingOutAppUnitSelection
                };
                
                _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVPreviewed, (AnalyticsConstants.Properties.PointsProperty, data.Count), (AnalyticsConstants.Properties.RelativeTo, MeasuringUnitsSettings.SettingOutPointRelativism.ToString()), (AnalyticsConstants.Properties.CreationType, type.ToString()));

                return NavigationService.Navigate<SettingOutDataImportedViewModel, SettingOutModel>(model);
            }

            // Going backwards, previous data needs to be changed with our new values
            var parameter = Parameter.SettingOutModel;
            // An existing model is updated in place and passed on, so whoever holds that same
            // object sees the new points and relativism.
            parameter.PointRelativism = MeasuringUnitsSettings.SettingOutPointRelativism;
            parameter.PointData = RawTargets.Select(x =>
                new SettingOutTargetPointModel
                {
                    X = x.X,
                    Y = x.Y,
                    RadiusSizePreset = x.RadiusSize,
                    Unit = x.Unit
                }).ToList();

            _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVPreviewed, (AnalyticsConstants.Properties.PointsProperty, parameter.PointData.Count), (AnalyticsConstants.Properties.RelativeTo, MeasuringUnitsSettings.SettingOutPointRelativism.ToString()), (AnalyticsConstants.Properties.CreationType, parameter.Origin.ToString()));

            return NavigationService.Navigate<SettingOutDataImportedViewModel, SettingOutModel>(Parameter.SettingOutModel);
        }

        Task OnEdit(Target target)
        {
            StartListeningForReturnResults();
            // When editing, the total stays the same and the number shown is the target's current
            // position.
            var parameter = new AddCoordinateParameter
            {
                Target = target,
                CurrentTargetNumber = Targets.IndexOf(target) + 1, // Starts at 0, needs to start at 1
                IsNewTarget = false,
                TotalTargets = Targets.Count,
                SettingOutUnits = CurrentUnitSelection
            };
            MeasuringUnitsSettings.SettingOutAppUnitSelection = CurrentUnitSelection;
            return NavigationService.Navigate<AddCoordinateViewModel, AddCoordinateParameter>(parameter);
        }
        
        /// <summary>
        /// Indices are renumbered after removal, so the remaining targets stay numbered 1 to Count
        /// with no gaps.
        /// </summary>
        void OnDelete(Target target)
        {
            Targets.Remove(target);
            RefreshIndexValues();
            RaisePropertyChanged(() => HasTargets);
            PreviewCommand?.RaiseCanExecuteChanged();
            // Recalculate index number for points, handled by BravodexObservableCollection on iOS
            if (OperatingSystem.IsAndroid())
                RaisePropertyChanged(() => Targets);
            
            _analyticsService.Track(AnalyticsConstants.UserEvents.PointDeleted);
        }

        protected override Task OnResultReturned(ViewModelResultMessage message)
        {
            // Results from any other screen are ignored.
            if (!message.IsFrom<AddCoordinateViewModel>())
                return Task.CompletedTask;

            var result = message.GetResult<AddCoordinateReturn>(true);
            if (result == null)
                return Task.CompletedTask;

            // When no target comes back, the code still falls through to UpdateUnits and
            // renumbering, so a unit change made on that screen is applied.
            if (result.Target != null)
            {
                MeasuringUnitsSettings.SettingOutAppUnitSelection = result.Unit;
                result.Target.SetUnit(result.Unit, false);

                // Set for the inserted target, but RefreshIndexValues below renumbers every target
                // by position anyway.
                result.Target.Index = result.CoordinateNumber;
                // Remove followed by Insert moves an edited target to its chosen number; for a new
                // target the Remove finds nothing. Example: with four targets, editing the fourth
                // to number 2 removes it and inserts it at index 1.
                Targets.Remove(result.Target);
                Targets.Insert(result.CoordinateNumber - 1, result.Target);

                // The parameters of the original navigation tell whether this was an add or an
                // edit, which picks the analytics event.
                var parameter = message.GetParameters<AddCoordinateParameter>();
                var eventName = parameter.IsNewTarget
                    ? AnalyticsConstants.UserEvents.PointAdded
                    : AnalyticsConstants.UserEvents.PointEdited;

                _analyticsService.Track(eventName,
                    (AnalyticsConstants.Properties.RelativeTo, MeasuringUnitsSettings.SettingOutPointRelativism.ToString()),
                    (AnalyticsConstants.Properties.X, result.Target.X),
                    (AnalyticsConstants.Properties.Y, result.Target.Y),
                    (AnalyticsConstants.Properties.Tolerance, result.Target.RadiusSize.ToString()));
            }

            // Units have changed in setting up, update
            UpdateUnits();
            // Position decides numbering, so this must follow the insert.
            RefreshIndexValues();
            RaisePropertyChanged(() => HasTargets);
            PreviewCommand?.RaiseCanExecuteChanged();
            // Recalculate index number for points, handled by BravodexObservableCollection on iOS
            if (OperatingSystem.IsAndroid())
            {
                RaisePropertyChanged(() => Targets);
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies the global unit to every target with SetUnit(..., true). The Updated stamp is
        /// set inside the loop, so it is written only when at least one target exists and a model
        /// was passed in.
        /// </summary>
        void UpdateUnits()
        {
            CurrentUnitSelection = MeasuringUnitsSettings.SettingOutAppUnitSelection;

            foreach (var item in Targets)
            {
                item.SetUnit(CurrentUnitSelection, true);
                if(Parameter?.SettingOutModel != null)
                    Parameter.SettingOutModel.Updated = DateTime.UtcNow;
            }
        }

        void RefreshIndexValues()
        {
            // Numbers are 1-based: the target at index 0 gets 1.
            for (int i = 0; i < Targets.Count; i++)
            {
                Targets[i].Index = i + 1;
            }
        }

        /// <summary>
        /// Only the global setting and the label change; the stored target values stay as they are,
        /// and RawTargets reads them under the new mode.
        /// </summary>
        public void SetRelativism(MeasuringUnitsSettings.SettingOutRelativism origin)
        {
            MeasuringUnitsSettings.SettingOutPointRelativism = origin;
            RelativismString = _converter.Convert(origin, null);
            
            _analyticsService.Track(AnalyticsConstants.UserEvents.RelativeToChanged, (AnalyticsConstants.Properties.RelativeTo, origin.ToString()));
        }

        async Task OnLegacyRelativismSelectionCommand()
        {
            // On iOS 14 or later this command returns without showing a picker.
            if (OperatingSystem.IsIOSVersionAtLeast(14, 0, 0))
                return;
            
            // Two-option picker, with the current relativism preselected.
            var picked = await DialogService.ShowPicker(Localisation.Setting_Out_Create_Show_Numbers, string.Empty, new List<string> { Localisation.Setting_Out_ViewMode_Origin, Localisation.Setting_Out_ViewMode_Relative },
                    (MeasuringUnitsSettings.SettingOutPointRelativism == MeasuringUnitsSettings.SettingOutRelativism.Origin ? Localisation.Setting_Out_ViewMode_Origin
                        : Localisation.Setting_Out_ViewMode_Relative),
                    (s) => s);

            // Compared with the localized texts; any other result leaves the setting unchanged.
            if (picked == Localisation.Setting_Out_ViewMode_Origin)
            {
                // Absolute
                SetRelativism(MeasuringUnitsSettings.SettingOutRelativism.Origin);
            }
            else if (picked == Localisation.Setting_Out_ViewMode_Relative)
            {
                // Relative
                SetRelativism(MeasuringUnitsSettings.SettingOutRelativism.Relative);
            }
        }
    }
}
