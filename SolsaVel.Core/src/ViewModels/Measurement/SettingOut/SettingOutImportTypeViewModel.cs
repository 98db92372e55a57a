/*
 * Offers the ways to start a setting-out layout: importing a CSV file, importing a CAD drawing,
 * creating a new CSV, or opening help in a browser. Both import paths show the platform file
 * picker filtered by types from the file type provider, then check the chosen file's extension
 * themselves. A wrong extension opens the error screen with a format-specific parameter, while a
 * match opens the matching processing view model with the picked file. Picker cancellation and any
 * other exception are logged and swallowed, so the import commands never fault to the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Microsoft.Maui.Storage;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    public class SettingOutImportTypeViewModel : BaseViewModel
    {
        private readonly IFileTypeProvider _fileTypeProvider;
        private readonly IBrowserService _browserService;
        private readonly IAnalyticsService _analyticsService;

        public SettingOutImportTypeViewModel(IFileTypeProvider _fileTypeProvider, IBrowserService _browserService, IMvxNavigationService _navigationService, IAnalyticsService _analyticsService)
            : base(_navigationService)
        {
            this._fileTypeProvider = _fileTypeProvider;
            this._browserService = _browserService;
            this._analyticsService = _analyticsService;
        }

        #region View Bound Props

        public string Title => Localisation.Setting_Out_Import_Type_Title;

        #endregion

        #region Commands

        private ICommand _helpCommand;
        public ICommand HelpCommand
        {
            // Each command is created on first access and reused after that.
            get => _helpCommand ?? (_helpCommand = new MvxAsyncCommand(OnHelp));
        }

        private ICommand _importCSVCommand;
        public ICommand ImportCSVCommand
        {
            get => _importCSVCommand ?? (_importCSVCommand = new MvxAsyncCommand(OnImportCSV));
        }

        private ICommand _importCadCommand;
        public ICommand ImportCadCommand
        {
            get => _importCadCommand ?? (_importCadCommand = new MvxAsyncCommand(OnImportCad));
        }

        private ICommand _createCSVCommand;
        public ICommand CreateCSVCommand
        {
            get => _createCSVCommand ?? (_createCSVCommand = new MvxAsyncCommand(OnCreateCSV));
        }

        #endregion

        #region Bound Methods

        private Task OnHelp() => _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);

        private async Task OnImportCSV()
        {
            try
            {
                PickOptions options = new PickOptions
                {
                    FileTypes = new FilePickerFileType(_fileTypeProvider.GetCSVFileTypes())
                };

                _analyticsService.Track(AnalyticsConstants.UserEvents.ImportLayoutCSV);
                Logger.Singleton.Info(GetType().Name, "Showing File Picker");

                // The result is null when the user dismisses the picker.
                var result = await FilePicker.PickAsync(options);

                await Task.Yield();

                // A null result or empty path ends the flow with only a warning; no error screen
                // is shown.
                if (string.IsNullOrEmpty(result?.FullPath)) { Logger.Singleton.Warn(GetType().Name, "Null file path returned from Picker result. Likely cancelled."); return; }

                Logger.Singleton.Info(GetType().Name, $"File Picker - {result.FullPath}");

                // Extension keeps the leading dot: 'plan.CSV' gives '.CSV', which passes the
                // case-insensitive check below, while a file with no extension gives an empty
                // string and goes to the error screen.
                string extension = new FileInfo(result.FullPath).Extension;

                if (!extension.Equals(".csv", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The error screen is awaited before the analytics event is tracked, so the
                    // event follows that navigation.
                    await NavigationService.Navigate<SettingOutErrorViewModel, SettingOutErrorParameter>(new CsvFormatErrorParameter(extension));
                    _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVErrorFileType, (AnalyticsConstants.Properties.FileFormatProperty, extension));
                    return;
                }

                _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVImported);
                // The picked FileResult itself is the CSV processing screen's parameter.
                await NavigationService.Navigate<ProcessCsvViewModel, FileResult>(result);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged as a warning, not an error.
                Logger.Singleton.Warn(GetType().Name, "CSV File picking cancelled");
            }
            catch (Exception e)
            {
                // Any other failure, including one thrown by navigation, is logged and also
                // recorded as a silent exception; the user sees no message.
                Logger.Singleton.Error(GetType().Name, $"Error picking file, {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
        }

        private async Task OnImportCad()
        {
            try
            {
                PickOptions options = new PickOptions
                {
                    FileTypes = new FilePickerFileType(_fileTypeProvider.GetCADFileTypes())
                };

                _analyticsService.Track(AnalyticsConstants.UserEvents.ImportLayoutCSV);
                Logger.Singleton.Info(GetType().Name, "Showing File Picker");

                var result = await FilePicker.PickAsync(options);

                await Task.Yield();

                if (string.IsNullOrEmpty(result?.FullPath)) { Logger.Singleton.Warn(GetType().Name, "Null file path returned from Picker result. Likely cancelled."); return; }

                Logger.Singleton.Info(GetType().Name, $"File Picker - {result.FullPath}");

                string extension = new FileInfo(result.FullPath).Extension;

                // Either .dwg or .dxf is accepted, in any letter case; anything else opens the CAD
                // format error screen.
                if (!extension.Equals(".dwg", StringComparison.InvariantCultureIgnoreCase) && !extension.Equals(".dxf", StringComparison.InvariantCultureIgnoreCase))
                {
                    await NavigationService.Navigate<SettingOutErrorViewModel, SettingOutErrorParameter>(new CadFormatErrorParameter(extension));
                    _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCadErrorFileType, (AnalyticsConstants.Properties.FileFormatProperty, extension));
                    return;
                }

                _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVImported);
                // Accepted CAD files go to the CAD processing screen with the FileResult as its
                // parameter.
                await NavigationService.Navigate<ProcessCadViewModel, FileResult>(result);
            }
            catch (OperationCanceledException)
            {
                Logger.Singleton.Warn(GetType().Name, "Cad File picking cancelled");
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(GetType().Name, $"Error picking file, {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
        }
        private Task OnCreateCSV()
        {
            // No targets are passed; Origin records that the create path was taken.
            SettingOutCreateFileParameter param = new SettingOutCreateFileParameter
            {
                Targets = null,
                Origin = SettingOutModel.CreationPath.Create,
            };

            _analyticsService.Track(AnalyticsConstants.UserEvents.CreateLayoutCSV);

            return NavigationService.Navigate<SettingOutCreateFileViewModel, SettingOutCreateFileParameter>(param);
        }

        #endregion
    }
}
