/*
 * Naming screen for a project, file or layer that validates input as it changes and returns the
 * accepted name. Initialize picks a hint and a starting value by item type, and for files it first
 * looks for a copy name that does not clash. Setting InputValue reruns ProcessErrors, and both
 * InputValue and ErrorMessage raise a change notification for ContinueCommand. Continue runs the
 * parameter's callback and then closes with the name as the result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.ViewModels.Project
{
    public class NameProjectItemViewModel : BaseViewModelReturn<NameProjectItemParameter, string>
    {
        private string _title;
        private string _inputValue;
        private string _inputHint;
        private string _errorMessage;

        private IMvxAsyncCommand _continueCommand;

        public NameProjectItemViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        protected override bool CloseOnRestoreFromProcessDeath => true;

        public override bool WaitToFullyClose => true;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string InputValue
        {
            get => _inputValue;
            set
            {
                if (SetProperty(ref _inputValue, value))
                {
                    ProcessErrors();
                    RaisePropertyChanged(() => ContinueCommand);
                }
            }
        }

        public string InputHint
        {
            get => _inputHint;
            set => SetProperty(ref _inputHint, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (SetProperty(ref _errorMessage, value))
                    RaisePropertyChanged(() => ContinueCommand);
            }
        }

        /// <summary>
        /// Requires a non-empty name and no current validation error.
        /// </summary>
        public bool CanContinue => !string.IsNullOrEmpty(InputValue) && string.IsNullOrEmpty(ErrorMessage);

        public IMvxAsyncCommand ContinueCommand => _continueCommand ??
                                                   (_continueCommand = new MvxAsyncCommand(OnContinue, () => CanContinue));

        public override async Task Initialize()
        {
            Title = Parameter?.Title;
            
            // A null Parameter, or any type other than Project or File, falls to the layer rename
            // hint.
            switch (Parameter?.Type)
            {
                case NewProjectItemType.Project:
                    InputHint = Localisation.New_Project_Example_Text;
                    // Assigning InputValue here already runs validation, so a starting name that
                    // is too long or already taken shows its error at once.
                    InputValue = Parameter?.CurrentName;
                    break;
                case NewProjectItemType.File:
                    InputHint = Localisation.New_Measurement_Example_Text;
                    InputValue = RenameWithCopyUntilValid(Parameter?.CurrentName);
                    break;
                default:
                    InputHint = Localisation.Measurement_Layers_Dialog_Rename_Layer_Hint;
                    InputValue = Parameter?.CurrentName;
                    break;
            }

            await base.Initialize();
        }

        /// <summary>
        /// Keeps the name if it is not taken. Otherwise it tries the localised copy format applied
        /// to the name, then that copy name followed by " 2", " 3" and so on, up to fifty tries.
        /// After the fiftieth try, the candidate ending in 50 is returned as is. Null or empty
        /// input returns null.
        /// </summary>
        private string RenameWithCopyUntilValid(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return null;

            int maxAttempts = 50;
            int attempt = 0;
            string newFilename = filename;
            string copyTemplate = Localisation.File_Duplicate_Name_Copy_Format;
            string newFilenameTemplate = String.Format(copyTemplate, filename);

            while (attempt++ < maxAttempts && IsMeasurementNameUsed(newFilename))
            {
                newFilename = attempt == 1 ?
                        newFilenameTemplate :
                        newFilenameTemplate + $" {attempt}";
            }

            return newFilename;
        }

        /// <summary>
        /// Blank names never count as used; otherwise the untrimmed name must match an entry in
        /// InvalidValues exactly, and a missing list means unused.
        /// </summary>
        private bool IsMeasurementNameUsed(string name)
        {
            var trimmedName = name?.Trim();
            if (string.IsNullOrEmpty(trimmedName))
                return false;

            return Parameter?.InvalidValues?.Contains(name) ?? false;
        }

        private void ProcessErrors()
        {
            // Layers are never validated here, so their ErrorMessage stays as it was.
            if (Parameter?.Type == NewProjectItemType.Layer) return;

            ErrorMessage = null;
            // Files use the file-name limit; every other type uses the project limit. A name that
            // is both too long and taken reports only the length error.
            var maxNameLength = Parameter?.Type == NewProjectItemType.File ?
                AppDeviceSettings.Max_File_Name_Length :
                AppDeviceSettings.Max_Project_Name_Length;

            if (InputValue.Length > maxNameLength)
            {
                ErrorMessage = string.Format(Localisation.New_Project_Length_Error, maxNameLength);
                return;
            }

            if (Parameter?.InvalidValues?.Contains(InputValue) ?? false)
                ErrorMessage = Parameter?.Type == NewProjectItemType.File ?
                    Localisation.Save_Measurement_Error :
                    Localisation.Load_Measurement_Dialog_Rename_Project_Error;
        }

        private Task OnContinue()
        {
            // The callback runs before the screen closes, and it receives the same name that
            // becomes the result.
            Parameter?.ActionOnContinue?.Invoke(InputValue);
            return CloseWithResult(InputValue);
        }
    }
}
