/*
 * Shows an image loaded from a source path, lets the user pick a replacement photo, rotate it and
 * switch crop modes, then saves the edited bitmap to a destination path. Initialize loads
 * ImageToEdit, and Apply writes ImageResult, invalidates the image cache for that path and closes
 * with true. Cancel and Reset reload the source and leave edit mode. Closing while editing only
 * leaves edit mode. On first appearance with no image, the picker opens at once, and the screen
 * closes with false if no image arrives.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.Imaging;

/// <summary>
/// Navigation parameter for the editor; Create sets both paths to the same value, so applying
/// overwrites the file that was read.
/// </summary>
public class ImageEditViewModelParameter
{
    public static ImageEditViewModelParameter Create(string path) =>
        new()
        {
            SourcePath = path,
            DestinationPath = path
        };
    
    public string SourcePath { get; set; }
    
    public string DestinationPath  { get; set; }
}

public class ImageEditViewModel : BaseViewModelReturn<ImageEditViewModelParameter, bool>
{
    private readonly IMediaPickerService _mediaPicker;
    private readonly IExportBitmapHandler _bitmapHandler;
    private readonly IDialogService _dialogService;
    private readonly IFileSystem _fileSystem;
    private readonly IImageCacheService _imageCacheService;
    /// <summary>
    /// Location handed to the photo picker for the picked photo, inside the file system's cache
    /// directory.
    /// </summary>
    private string TempImgLocation => Path.Combine(_fileSystem.CachePath, "TempLogo");
    /// <summary>
    /// Set on the first run of InitialisePickerForStartState so the automatic picker opens at most
    /// once per instance, even if the view appears again.
    /// </summary>
    private bool _hasShownInitialPicker;
    public override bool WaitToFullyClose => true;

    public ImageEditViewModel(
        IMvxNavigationService         navigationService,
        IExportBitmapHandler          bitmapHandler,
        IMediaPickerService           mediaPicker,
        IImageCacheService            imageCacheService,
        IDialogService                dialogService,
        IFileSystem                   fileSystem)
        : base(navigationService)
    {
        _bitmapHandler = bitmapHandler;
        _mediaPicker = mediaPicker;
        _dialogService = dialogService;
        _fileSystem = fileSystem;
        _imageCacheService = imageCacheService;
        // Editing starts with the crop window fixed; ToggleCropModeCommand flips this flag.
        IsCropWindowFixed = true;
        IgnoreDragExtendedScalar = true;
        // Reset and Cancel share one handler: reload the source image and leave edit mode.
        ResetCommand = new MvxCommand(CancelCommandExecute);
        RotateRightCommand = new MvxCommand(RotateRightCommandExecute);
        // Orientation is a plain integer step counter that is never wrapped here: left decrements
        // and right increments, so two left taps from 0 give -2.
        RotateLeftCommand = new MvxCommand(() => Orientation--);
        CancelCommand = new MvxCommand(CancelCommandExecute);
        ApplyCommandAsync = new MvxAsyncCommand(ApplyCommandExecuteAsync);
        EditCommand = new MvxCommand(() => IsEditing = true);
        ReplaceCommandAsync = new MvxAsyncCommand(ReplaceCommandExecuteAsync);
        ToggleCropModeCommand = new MvxCommand(() => IsCropWindowFixed = !IsCropWindowFixed);
    }
    
    public IMvxCommand ResetCommand { get; }
    
    public IMvxCommand RotateRightCommand { get;  }
    
    public IMvxCommand RotateLeftCommand { get;  }
    
    public IMvxCommand CancelCommand { get;  }
    
    public IMvxAsyncCommand ApplyCommandAsync { get;  }

    public IMvxCommand EditCommand { get;  }
    
    public IMvxAsyncCommand ReplaceCommandAsync { get;  }

    public IMvxCommand ToggleCropModeCommand { get; }
    
    private SKBitmap _imageToEdit;
    
    public SKBitmap ImageToEdit
    {
        get => _imageToEdit;
        set => SetProperty(ref _imageToEdit, value);
    }

    private SKBitmap _imageResult;
    
    /// <summary>
    /// Nothing in this class assigns ImageResult; Apply saves only when both it and ImageToEdit are
    /// non-null.
    /// </summary>
    public SKBitmap ImageResult
    {
        get => _imageResult;
        set => SetProperty(ref _imageResult, value);
    }
    
    private bool _isEditing;

    public bool IsEditing
    {
        get => _isEditing;
        set
        {
            SetProperty(ref _isEditing, value);
            // NavigationBarTitle is computed from IsEditing, so its change must be raised here for
            // the title to switch.
            RaisePropertyChanged(() => NavigationBarTitle);
        }
    }

    private int _orientation;

    public int Orientation
    {
        get => _orientation;
        set => SetProperty(ref _orientation, value);
    }

    private bool _isCropWndowFixed;

    public bool IsCropWindowFixed
    {
        get => _isCropWndowFixed;
        set => SetProperty(ref _isCropWndowFixed, value);
    }

    private bool _ignoreDragExtendedScalar;

    public bool IgnoreDragExtendedScalar
    {
        get => _ignoreDragExtendedScalar;
        set => SetProperty(ref _ignoreDragExtendedScalar, value);
    }
    
    public string NavigationBarTitle => IsEditing
        ? Localisation.Image_Edit_Edit_Logo_Heading
        : Localisation.Image_Edit_View_Logo_Heading;

    public override Task Initialize()
    {
        // The loaded bitmap may be null; the start-up picker and CancelCommandExecute both handle
        // that case.
        ImageToEdit = _bitmapHandler.GetBitmap(Parameter.SourcePath);
        return base.Initialize();
    }
    
    private async Task ReplaceCommandExecuteAsync()
    {
        // Starts as Success and is overwritten only if the picker invokes the callback, so a
        // picker that never reports an outcome is treated as success.
        PickerResult result = PickerResult.Success;
        var media = await _mediaPicker.PickPhoto(TempImgLocation, e => result = e);
        await OnImagePickedAsync(result, media);
    }

    /// <summary>
    /// Only Success changes the image and enters edit mode; every outcome is tracked, and the three
    /// failure outcomes also show an error dialog.
    /// </summary>
    private async Task OnImagePickedAsync(PickerResult result, SKImage image)
    {
        switch (result)
        {
            case PickerResult.Success:
                // The picked SKImage is copied into a bitmap and then disposed here, so this
                // method takes over the image it receives.
                ImageToEdit = SKBitmap.FromImage(image);
                image.Dispose();
                IsEditing = true;
                AnalyticsService.Track(AnalyticsConstants.UserEvents.PickedLogoSuccess);
                break;
            
            case PickerResult.Cancelled:
                AnalyticsService.Track(AnalyticsConstants.UserEvents.PickedLogoCancel);
                break;
            
            case PickerResult.NotSupported:
                AnalyticsService.Track(AnalyticsConstants.UserEvents.PickedLogoUnsupported);
                await ShowError(Localisation.Edit_Background_Picker_Fail_Unsupported_Title,
                    Localisation.Edit_Background_Picker_Fail_Unsupported_Body);
                break;
            
            case PickerResult.PermissionDenied:
                AnalyticsService.Track(AnalyticsConstants.UserEvents.PickedLogoPermissionDenied);
                await ShowError(Localisation.Edit_Background_Picker_Fail_Permission_Title,
                    Localisation.Edit_Background_Picker_Fail_Permission_Body);
                break;
            
            case PickerResult.Error:
                AnalyticsService.Track(AnalyticsConstants.UserEvents.PickedLogoFailed);
                await ShowError(Localisation.Measurement_Unexpected_Error_Dialog_Title,
                    Localisation.Measurement_Unexpected_Error_Dialog_Body);
                break;
        }
    }

    private async Task ApplyCommandExecuteAsync()
    {
        // With no source or no edited result there is nothing to save, so the screen closes with
        // false and leaves the file untouched.
        if (ImageToEdit == null || ImageResult == null)
        {
            Result = false;
            await NavigationService.Close(this);
            return;
        }

        _bitmapHandler.SaveBitmap(ImageResult, Parameter.DestinationPath);
        // Invalidated after saving, so that later reads of the destination path get the new file
        // rather than a cached copy.
        await _imageCacheService.InvalidateCacheAsync(Parameter.DestinationPath);
        Result = true;
        await NavigationService.Close(this);

    }

    private void RotateRightCommandExecute() => Orientation++;

    private void CancelCommandExecute()
    {
        var oldImage = ImageToEdit;
        // Clearing first guarantees a change notification even when the same old bitmap is put
        // back below.
        ImageToEdit = null;
        IsEditing = false;
        
        var replacedImage = _bitmapHandler.GetBitmap(Parameter.SourcePath);
        // The old bitmap is disposed only when a reload succeeded; if the reload returns null, the
        // old one is kept and shown again.
        if (replacedImage != null) oldImage?.Dispose();
        ImageToEdit = replacedImage ?? oldImage;
    }

    protected override Task Close()
    {
        // While editing, closing discards the edits and stays on screen; a second close, now out
        // of edit mode, really closes.
        if (IsEditing)
        {
            CancelCommandExecute();
            return Task.CompletedTask;
        }

        return base.Close();
    }

    /// <summary>
    /// Started on a background task without awaiting; the UI work inside is marshalled onto the
    /// main thread.
    /// </summary>
    public override void ViewAppeared() => Task.Run(InitialisePickerForStartState);

    private async Task InitialisePickerForStartState()
    {
        if (_hasShownInitialPicker) return;
        _hasShownInitialPicker = true;

        // On Android, waits 500 ms before opening the picker.
        if (OperatingSystem.IsAndroid()) await Task.Delay(500);
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (ImageToEdit == null)
            {
                await ReplaceCommandExecuteAsync();

                // Waits 500 ms after the picker returns, then closes with false if there is still
                // no image, e.g. after a cancel or an error.
                await Task.Delay(500);

                if (ImageToEdit == null)
                {
                    Result = false;
                    await NavigationService.Close(this);
                }
            }
        });
    }

    private async Task ShowError(string title, string body)
    {
        // The error dialog is shown only after a one-second delay.
        await Task.Delay(1000);
        await _dialogService.ShowOkAsync(title, body, DialogIcon.Error, Dialogs.Orientation.Vertical, false);
    }
}
