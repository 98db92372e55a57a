/*
 * Drives a menu of up to three measurement options passed in a MeasurementToggleMenuSetup, and
 * returns the chosen MeasurementToggleOption when it closes. Initialize copies the title, options
 * and disabled flags from Parameter. Selecting through SelectCommand either moves CurrentSelection
 * or, for a disabled option, shows its hint text. Changing CurrentSelection refreshes the Body
 * description and the auto switch, which reads and writes the shared
 * MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled setting, inverted for OpenMeasurement.
 * Close puts the selected option into Result.
 */
using SolsaVel.Core.Converters;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class MeasurementToggleMenuViewModel : BaseViewModelReturn<MeasurementToggleMenuSetup, MeasurementToggleOption>
    {
        protected override bool CloseOnRestoreFromProcessDeath => true;

        /// <summary>
        /// With a parameter present, the screen name gains a suffix; a base name "A" and suffix "B"
        /// give "A/B".
        /// </summary>
        protected override string ScreenName => Parameter is null ? base.ScreenName : base.ScreenName + "/" + Parameter.GetScreenNameSuffix();

        public override bool WaitToFullyClose => false;

        private bool _modalStart;
        public bool ModalStart
        {
            get => _modalStart;
            set => SetProperty(ref _modalStart, value);
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set => SetProperty(ref _title, value);
        }

        private string _primaryCtaTitle;
        public string PrimaryCtaTitle
        {
            get { return _primaryCtaTitle; }
            set => SetProperty(ref _primaryCtaTitle, value);
        }

        private string _body;
        public string Body
        {
            get { return _body; }
            set => SetProperty(ref _body, value);
        }

        private bool _hasAutoOption;
        public bool HasAutoOption
        {
            get => _hasAutoOption;
            set { SetProperty(ref _hasAutoOption, value); }
        }

        /// <summary>
        /// Once HasAutoOption is true, every assignment is written back to the setting through
        /// ApplyAutoStateValue, even when the value is unchanged.
        /// </summary>
        private bool _autoOn;
        public bool AutoOn
        {
            get => _autoOn;
            set
            {
                SetProperty(ref _autoOn, value);
                ApplyAutoStateValue();
            }
        }

        /// <summary>
        /// Counts every supplied option, though only the first three get a slot below.
        /// </summary>
        private int _totalOptions;
        public int TotalOptions
        {
            get { return _totalOptions; }
            set => SetProperty(ref _totalOptions, value);
        }

        private MeasurementToggleOption _optionOne;
        public MeasurementToggleOption OptionOne
        {
            get { return _optionOne; }
            set => SetProperty(ref _optionOne, value);
        }

        private MeasurementToggleOption _optionTwo;
        public MeasurementToggleOption OptionTwo
        {
            get { return _optionTwo; }
            set => SetProperty(ref _optionTwo, value);
        }

        private MeasurementToggleOption _optionThree;
        public MeasurementToggleOption OptionThree
        {
            get { return _optionThree; }
            set => SetProperty(ref _optionThree, value);
        }

        /// <summary>
        /// Options start enabled; Initialize turns one off only where DisabledOptions says so.
        /// </summary>
        private bool _optionOneEnabled = true;
        public bool OptionOneEnabled
        {
            get { return _optionOneEnabled; }
            set => SetProperty(ref _optionOneEnabled, value);
        }

        private bool _optionTwoEnabled = true;
        public bool OptionTwoEnabled
        {
            get { return _optionTwoEnabled; }
            set => SetProperty(ref _optionTwoEnabled, value);
        }

        private bool _optionThreeEnabled = true;
        public bool OptionThreeEnabled
        {
            get { return _optionThreeEnabled; }
            set => SetProperty(ref _optionThreeEnabled, value);
        }

        /// <summary>
        /// The setter needs Parameter.Options to be non-null and the value to be a valid index,
        /// because both refresh methods index Options with it. It updates Body first, then syncs
        /// AutoOn, which in turn writes the same value back to the setting.
        /// </summary>
        private int _currentSelection;
        public int CurrentSelection
        {
            get { return _currentSelection; }
            set
            {
                SetProperty(ref _currentSelection, value);
                UpdateCurrentSelectionText();
                UpdateAutoStateValue();
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        private IMvxCommand<int> _selectCommand;
        public IMvxCommand<int> SelectCommand
        {
            get => _selectCommand ??= new MvxCommand<int>(OnSelection);
        }

        public MeasurementToggleMenuViewModel(
            IMvxNavigationService navigationService)
            : base(navigationService)
        {
        }

        /// <summary>
        /// Order matters on a new instance. CurrentSelection is set while HasAutoOption is still
        /// false, so neither auto method touches the setting. AutoOn is then loaded before
        /// HasAutoOption becomes true, so that first load is not written back. Parameter.Current
        /// must be one of Options, since otherwise IndexOf gives -1 as the selection.
        /// </summary>
        public override Task Initialize()
        {
            PrimaryCtaTitle = Localisation.Ok;

            if (Parameter is not null)
            {
                Title = Parameter.Title;
                ModalStart = Parameter.ModalStart;
                if (Parameter.Options is not null)
                {
                    TotalOptions = Parameter.Options.Count;
                    CurrentSelection = Parameter.Options.IndexOf(Parameter.Current);

                    MeasurementToggleOption option = Parameter.Options[CurrentSelection];
                    // Only a starting option of CompleteMeasurement or OpenMeasurement turns on
                    // the auto switch; any other start leaves HasAutoOption false, and nothing
                    // else in this class sets it. With the setting true, CompleteMeasurement
                    // starts with AutoOn true and OpenMeasurement with AutoOn false.
                    switch (option)
                    {
                        case MeasurementToggleOption.CompleteMeasurement:
                            AutoOn = MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled;
                            HasAutoOption = true;
                            break;
                        case MeasurementToggleOption.OpenMeasurement:
                            AutoOn = !MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled;
                            HasAutoOption = true;
                            break;
                    }
                }

                // Options past the third are counted but never shown. TotalOptions stays 0 when
                // Options is null, so these lines are then skipped.
                if (TotalOptions > 0) OptionOne = Parameter.Options[0];
                if (TotalOptions > 1) OptionTwo = Parameter.Options[1];
                if (TotalOptions > 2) OptionThree = Parameter.Options[2];

                // A true entry marks the option at that index as disabled; a shorter list leaves
                // the remaining options enabled.
                if (Parameter.DisabledOptions is not null)
                {
                    if (Parameter.DisabledOptions.Count > 0) OptionOneEnabled = !Parameter.DisabledOptions[0];
                    if (Parameter.DisabledOptions.Count > 1) OptionTwoEnabled = !Parameter.DisabledOptions[1];
                    if (Parameter.DisabledOptions.Count > 2) OptionThreeEnabled = !Parameter.DisabledOptions[2];
                }
            }

            return base.Initialize();
        }

        /// <summary>
        /// Handles only indices 0 to 2 and ignores any others. A disabled option does not change
        /// the selection; instead Body shows the hint at the same index when that hint exists and
        /// is non-empty, and otherwise nothing changes.
        /// </summary>
        private void OnSelection(int option)
        {
            if(option == 0)
            {
                if(OptionOneEnabled)
                    CurrentSelection = option;
                else if (Parameter is not null && Parameter.DisabledHintText is not null && Parameter.DisabledHintText.Count > 0 && !string.IsNullOrEmpty(Parameter.DisabledHintText[0]))
                    Body = Parameter.DisabledHintText[0];
            }

            if (option == 1)
            {
                if (OptionTwoEnabled)
                    CurrentSelection = option;
                else if (Parameter is not null && Parameter.DisabledHintText is not null && Parameter.DisabledHintText.Count > 1 && !string.IsNullOrEmpty(Parameter.DisabledHintText[1]))
                    Body = Parameter.DisabledHintText[1];
            }

            if (option == 2)
            {
                if (OptionThreeEnabled)
                    CurrentSelection = option;
                else if (Parameter is not null && Parameter.DisabledHintText is not null && Parameter.DisabledHintText.Count > 2 && !string.IsNullOrEmpty(Parameter.DisabledHintText[2]))
                    Body = Parameter.DisabledHintText[2];
            }
        }

        /// <summary>
        /// Result is set only when CurrentSelection is within Options; otherwise Result is left as
        /// it is.
        /// </summary>
        protected override Task Close()
        {
            if (Parameter is not null && Parameter.Options is not null && Parameter.Options.Count > CurrentSelection)
                Result = Parameter.Options[CurrentSelection];
            return base.Close();
        }

        /// <summary>
        /// An option without a case here leaves Body holding its previous text, which may be a hint
        /// shown for a disabled option.
        /// </summary>
        private void UpdateCurrentSelectionText()
        {
            MeasurementToggleOption option = Parameter.Options[CurrentSelection];

            switch (option)
            {
                case MeasurementToggleOption.BestFit:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_BestFit;
                    break;
                case MeasurementToggleOption.PlanView:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_PlanView;
                    break;
                case MeasurementToggleOption.Free3D:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_Free3D;
                    break;
                case MeasurementToggleOption.SideView:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_SideView;
                    break;
                case MeasurementToggleOption.Gradient:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_Gradient;
                    break;
                case MeasurementToggleOption.AnglesLines:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_AnglesLines;
                    break;
                case MeasurementToggleOption.AnglesSurfaces:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_AnglesSurfaces;
                    break;
                case MeasurementToggleOption.CompleteMeasurement:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_AreaOn;
                    break;
                case MeasurementToggleOption.OpenMeasurement:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_AreaOff;
                    break;
                case MeasurementToggleOption.Arc:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_Arc;
                    break;
                case MeasurementToggleOption.Circle:
                    Body = Localisation.Measurement_Button_Menu_Option_Description_Circle;
                    break;
            }
        }

        /// <summary>
        /// Reads the setting into AutoOn: CompleteMeasurement shows it as is and OpenMeasurement
        /// shows it inverted. Other options leave AutoOn unchanged.
        /// </summary>
        private void UpdateAutoStateValue()
        {
            if (!HasAutoOption)
                return;

            MeasurementToggleOption option = Parameter.Options[CurrentSelection];
            switch (option)
            {
                case MeasurementToggleOption.CompleteMeasurement:
                    AutoOn = MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled;
                    break;
                case MeasurementToggleOption.OpenMeasurement:
                    AutoOn = !MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled;
                    break;
            }
        }
        /// <summary>
        /// Mirrors UpdateAutoStateValue by writing AutoOn back, inverted for OpenMeasurement; with
        /// AutoOn false on OpenMeasurement, the setting becomes true.
        /// </summary>
        private void ApplyAutoStateValue()
        {
            if (!HasAutoOption)
                return;
            
            MeasurementToggleOption option = Parameter.Options[CurrentSelection];
            switch (option)
            {
                case MeasurementToggleOption.CompleteMeasurement:
                    MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled = AutoOn;
                    break;
                case MeasurementToggleOption.OpenMeasurement:
                    MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled = !AutoOn;
                    break;
            }
        }
    }
}
