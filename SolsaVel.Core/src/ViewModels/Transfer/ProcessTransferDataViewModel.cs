/*
 * Imports measurement transfer files from the directory given as the navigation parameter into a
 * grouping named "Transfer", showing progress, then deletes the directory. Initialize sets the
 * waiting UI and starts ProcessZip on a background task without awaiting it. Every bound property
 * is then set through the main thread service. Each .txt file whose path contains "Transfer_" is
 * read as JSON, filtered by mode and by a name-and-date match against measurements already in the
 * grouping, and saved. CleanUp deletes the directory after processing, when the screen closes and
 * when the view finishes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Transfer;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using Newtonsoft.Json;
using BravaFen;

namespace SolsaVel.Core.ViewModels.Transfer;

public class ProcessTransferDataViewModel: BaseViewModel<string>
{
    private readonly IDialogService _dialogService;
    private readonly IMainThreadService _mainThreadService;
    private readonly IFileService _fileService;
    private readonly IMvxMessenger _messengerService;
    private readonly IDateTimeService _dateTimeService;
    
    private string _message;
    private bool _processing = true;
    private string _progress;
    private string _buttonTitle;
    private bool _error;
        
    public string Message { get => _message; set => SetProperty(ref _message, value); }
    public bool Processing { get => _processing; set => SetProperty(ref _processing, value); }
    public string Progress { get => _progress; set => SetProperty(ref _progress, value); }
    public string ButtonTitle { get => _buttonTitle; set => SetProperty(ref _buttonTitle, value); }
    public bool Error { get => _error; set => SetProperty(ref _error, value); }
        
    /// <summary>
    /// The navigation parameter is the path of the directory holding the transfer files.
    /// </summary>
    private string DirectoryPath => Parameter;
        
    public ProcessTransferDataViewModel(IDateTimeService dateTimeService, 
        IDialogService dialogService, 
        IMainThreadService mainThreadService, 
        IFileService fileService, 
        IMvxMessenger messengerService,
        IMvxNavigationService navigationService) : base(navigationService)
    {
        _dialogService = dialogService;
        _mainThreadService = mainThreadService;
        _fileService = fileService;
        _messengerService = messengerService;
        _dateTimeService = dateTimeService;
    }

    public override Task Initialize()
    {
        Message = Localisation.Process_Transfer_Message_Processing;
        Processing = true;
        ButtonTitle = Localisation.Process_Transfer_Button_Wait;
        // Processing runs without being awaited, so Initialize completes at once. ProcessZip
        // catches its own exceptions and reports them through the bound properties.
        Task.Run(async () => await ProcessZip());
        return base.Initialize();
    }
        
    public override void ViewDestroy(bool viewFinishing = true)
    {
        if (viewFinishing)
            CleanUp(); // Just in case the user closes the app out then clean up and deletes the folder
        base.ViewDestroy(viewFinishing);
    }
        
    private async Task ProcessZip()
    {
        try
        {
            await Task.Delay(1000);
            await _fileService.Initialize();

            // Get the current transfer grouping or make the grouping
            var groupings = await _fileService.GetAllGroupings();
            // The grouping is matched by the exact name "Transfer"; if several match, the first
            // returned is used.
            var transferGrouping = groupings.FirstOrDefault(x => x.Name == "Transfer");
            if (transferGrouping == null)
            {
                transferGrouping = new Database.Models.Grouping()
                {
                    Name = "Transfer",
                    CreatedAt = _dateTimeService.UtcNow
                };
                // Save it so that its there if the process fails but some measurements are able to be added
                await _fileService.SaveGrouping(transferGrouping);
            }
                
            // Get the current measurements in it to compare agaisnt
            var filesInTransfer = await _fileService.GetAllFilesInGrouping(transferGrouping);
                
            if (Directory.Exists(DirectoryPath))
            {
                var files = Directory.GetFiles(DirectoryPath);
                for (var i = 0; i < files.Length; i++)
                {
                    // Progress counts every file in the directory, including ones skipped below.
                    // For example, the fourth of ten files shows 4 and 10 even if it isn't a
                    // transfer file.
                    SetProgress(i + 1, files.Length);
                        
                    // Check its a transfer file
                    if (!files[i].EndsWith(".txt") || !files[i].Contains("Transfer_")) continue;

                    var jsonString = string.Empty;
                    using (var reader = new StreamReader(File.Open(files[i], FileMode.Open))) // Reading from the disk as the measurements could be massive
                    {
                        jsonString = await reader.ReadToEndAsync();
                    }
                    // Deserialization returns null for JSON null, which is skipped. Malformed JSON
                    // throws, which ends the loop and goes to the catch block.
                    var transferFile = JsonConvert.DeserializeObject<MeasurementTransferFile>(jsonString);
                    if (transferFile == null) continue;
                    // Mode must parse to a BravodexModes value, and the NotSet,
                    // IrregularCurveLength and Calibration modes are never imported.
                    if (!Enum.TryParse(transferFile.Mode, out BravodexModes mode)) continue;
                    if (mode is BravodexModes.NotSet or BravodexModes.IrregularCurveLength or BravodexModes.Calibration) continue;

                    // Check the measurements aren't already there
                    var exists = filesInTransfer.Any(x =>
                        x.MeasurementDto?.CreatedAt == transferFile.Date &&
                        string.Equals(x.MeasurementDto?.Name, transferFile.Name));
                    // A file counts as already imported when a measurement in the grouping has the
                    // same CreatedAt and Name.
                    if (exists) continue;
                    
                    var delayTask = Task.Delay(200); // Dont run away with this process
                    var processTask = _fileService.SaveTransfer(transferFile.Name, mode.ToMeasurementMode(), transferFile.Date, transferFile.Measurements, transferFile.Result, transferGrouping);
                    // The delay and the save run together, so each imported file takes at least
                    // 200 ms. A failed save rethrows from WhenAll into the catch block.
                    await Task.WhenAll(delayTask, processTask);
                }
            }
            // This is also reached when the directory doesn't exist, so the screen shows the done
            // state with nothing imported.
            SetFinished();
        }
        catch (Exception e)
        {
            // The error state replaces the processing UI on the main thread. The finally block
            // still deletes the directory, including any files not yet processed.
            await _mainThreadService.InvokeOnMainThreadAsync(() =>
            {
                Logger.Singleton.LogException(e);
                Error = true;
                Processing = false;
                Message = Localisation.Process_Transfer_Message_Error;
                ButtonTitle = Localisation.Process_Transfer_Button_Done;
            });
        }
        finally
        {
            CleanUp();
        }
    }
        
    private void SetProgress(int current, int total)
    {
        // This call is not awaited, so the loop continues while the progress text is updated on
        // the main thread.
        _mainThreadService.InvokeOnMainThreadAsync(() =>
        {
            Progress = string.Format(Localisation.Process_Transfer_Progress, current, total);
        });
    }
        
    private void SetFinished()
    {
        _mainThreadService.InvokeOnMainThreadAsync(() =>
        {
            Message = Localisation.Process_Transfer_Message_Done;
            ButtonTitle = Localisation.Process_Transfer_Button_Done;
            Processing = false;
            // The refresh message is published after the done state is set, so screens showing
            // saved measurements can reload.
            _messengerService.Publish(new RefreshSavedMeasurementsMessage(this));
        });
    }

    protected async override Task Close()
    {
        // While processing, this screen closes only through the callback passed to the
        // confirmation dialog, which deletes the directory before closing.
        if (Processing)
        {
            await _dialogService.ShowConfirmationCancelAsync(Localisation.Process_Transfer_Dialog_Cancel_Title, Localisation.Process_Transfer_Dialog_Cancel_Body, Localisation.Process_Transfer_Dialog_Cancel_Continue, Localisation.Process_Transfer_Dialog_Cancel_Abort,
                DialogIcon.None, null,
                () => {
                    CleanUp();
                    return base.Close();
                }, Orientation.Vertical, false, ButtonStyle.Positive);
        }
        else
        {
            CleanUp();
            await base.Close();
        }
    }

    private void CleanUp()
    {
        try
        { // Delete the folder when done or cancelled, the files should be in the file service db now
            // CleanUp can run more than once, from the finally block, Close and ViewDestroy. The
            // Exists check skips a directory already removed, and any delete failure is logged and
            // swallowed.
            if(Directory.Exists(DirectoryPath)) Directory.Delete(DirectoryPath, true);
        }
        catch (Exception e)
        {
            Logger.Singleton.LogException(e);
        }
    }
}
