/*
 * Hosts an editor for a background image behind a measurement: the user picks, replaces, deletes,
 * crops, rotates and fades the image, or switches to moving the measurement layer, then applies or
 * undoes. Initialize builds an OpenCloseShapeRenderer holding a clone of the incoming background
 * and wraps it in a SkiaSceneExtended; the view's resize and draw commands then feed the canvas
 * into that scene. While the view is visible, camera matrix changes are forwarded to the
 * background's edit transform. Crop and opacity modes exclude each other, and leaving crop mode is
 * what actually crops the image. On apply, the edit matrix is converted through the camera into
 * the background matrix returned to the caller.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SkiaSharp;
using Orientation = SolsaVel.Core.ViewModels.Dialogs.Orientation;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// View model whose parameter carries the original result and measurement, and whose result
    /// returns the edited background together with the measurement passed in.
    /// </summary>
    public class BackgroundEditViewModel : BaseViewModelReturn<BackgroundEditViewModelParameter, BackgroundEditViewModelResult>, ISkiaViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IMediaPickerService _mediaPickerService;
        private readonly IFileSystem _fileSystemService;
        private readonly IMainThreadService _mainThreadService;

        public event EventHandler BackgroundReset;

        private int _canvasWidth;
        private int _canvasHeight;
        /// <summary>
        /// Edit-mode clone of the incoming background, kept as the undo template; the renderer only
        /// ever receives further clones of it, so edits never change this copy.
        /// </summary>
        private BackgroundImage _originalBackground;
        /// <summary>
        /// Starts true so the editor opens on the background layer; the setter's side effects run
        /// again in Initialize.
        /// </summary>
        private bool _isEditingBackground = true;
        private bool _isEditingOpacity = false;
        private bool _isCropping = false;
        private bool _isPicking = false;

        protected override bool CloseOnRestoreFromProcessDeath => true;

        /// <summary>
        /// Cache file that the photo picker writes to; DoMediaPickerAsync deletes it after every
        /// pick, whether it succeeded or not.
        /// </summary>
        private string TempImgLocation => System.IO.Path.Combine(_fileSystemService.CachePath,"TempBackgroundImage");
        
        public GestureMode GestureMode => GestureMode.Camera;
        
        /// <summary>
        /// Built on each resize and on a measurement reset; OnApply reads its RotationPlanView, and
        /// uses 0 when it is still null.
        /// </summary>
        private ViewInformation _setupViewState;
        
        private IMvxCommand<Tuple<SKCanvas, SKImageInfo>> _canvasDrawCommand;
        /// <summary>
        /// Unpacks the canvas and image info tuple from the view and hands both to Draw.
        /// </summary>
        public IMvxCommand<Tuple<SKCanvas, SKImageInfo>> CanvasDrawCommand => _canvasDrawCommand ??= new MvxCommand<Tuple<SKCanvas, SKImageInfo>>((t) => Draw(t.Item1, t.Item2));
        
        private IMvxCommand<Tuple<int, int>> _canvasResizeCommand;
        /// <summary>
        /// The view reports the new canvas size as a width and height tuple, which goes to Reset.
        /// </summary>
        public IMvxCommand<Tuple<int, int>> CanvasResizeCommand => _canvasResizeCommand ??= new MvxCommand<Tuple<int, int>>((t) => OnCanvasResizedCommand(t.Item1, t.Item2));

        /// <summary>
        /// No tap handling here; the view gets a null command for both single and double taps.
        /// </summary>
        public IMvxCommand<SKPoint> CanvasSingleTapCommand => null;

        public IMvxCommand CanvasDoubleTapCommand => null;

        private IMvxAsyncCommand _addImageCommand;
        /// <summary>
        /// Add is enabled only when no image is loaded, while change and delete are enabled only
        /// when one is; OnImageChanged raises CanExecuteChanged on all three after every image
        /// change.
        /// </summary>
        public IMvxAsyncCommand AddImageCommand => _addImageCommand ??= new MvxAsyncCommand(OnAddImageCommand, () => !ImageSelected);

        private IMvxAsyncCommand _changeImageCommand;
        public IMvxAsyncCommand ChangeImageCommand => _changeImageCommand ??= new MvxAsyncCommand(OnChangeImageCommand, () => ImageSelected);
        
        private IMvxAsyncCommand _deleteImageCommand;
        public IMvxAsyncCommand DeleteImageCommand => _deleteImageCommand ??= new MvxAsyncCommand(OnDeleteImage, () => ImageSelected);
        
        private IMvxAsyncCommand _applyCommand;
        public IMvxAsyncCommand ApplyCommand => _applyCommand ??= new MvxAsyncCommand(OnApply);

        private IMvxAsyncCommand _backgroundModeClickedCommand;
        /// <summary>
        /// Both layer buttons share OnSwapModeClicked, and the flag says whether the background
        /// layer is the target.
        /// </summary>
        public IMvxAsyncCommand BackgroundModeClickedCommand => _backgroundModeClickedCommand ??= new MvxAsyncCommand(() => OnSwapModeClicked(true));
        
        private IMvxAsyncCommand _measurementModeClickedCommand;

        public IMvxAsyncCommand MeasurementModeClickedCommand => _measurementModeClickedCommand ??= new MvxAsyncCommand(() => OnSwapModeClicked(false));
        
        private IMvxAsyncCommand _undoClickedCommand;
        public IMvxAsyncCommand UndoClickedCommand => _undoClickedCommand ??= new MvxAsyncCommand(OnUndoClicked);
        
        private IMvxAsyncCommand _cropClickedCommand;
        public IMvxAsyncCommand CropClickedCommand => _cropClickedCommand ??= new MvxAsyncCommand(OnCropClicked);
        
        private IMvxAsyncCommand _opacityClickedCommand;
        public IMvxAsyncCommand OpacityClickedCommand => _opacityClickedCommand ??= new MvxAsyncCommand(OnOpacityClicked);

        private IMvxAsyncCommand<float> _opacityChangedCommand;
        public IMvxAsyncCommand<float> OpacityChangedCommand => _opacityChangedCommand ??= new MvxAsyncCommand<float>(SetBackgroundImageOpacity);

        private IMvxAsyncCommand _rotateClockwiseCommand;
        public IMvxAsyncCommand RotateClockwiseCommand => _rotateClockwiseCommand ??= new MvxAsyncCommand(RotateClockwise);
        
        /// <summary>
        /// False both when there is no background and when a background exists without data.
        /// </summary>
        public bool ImageSelected => Renderer.Background?.Data != null;

        public bool IsEditingBackground
        {
            get => _isEditingBackground;
            // Runs its side effects on every assignment, even when the value does not change: the
            // measurement box is shown only outside background mode, and the active camera, if it
            // is a CameraBackgroundEdit, is told the mode.
            set
            {
                SetProperty(ref _isEditingBackground, value);
                Renderer.ShowMeasurementBox = !value;
                if (CameraRenderer?.Camera?.ActiveCamera is CameraBackgroundEdit camera)
                    camera.IsEditingBackground = value;
            }
        }

        public bool IsEditingOpacity
        {
            get => _isEditingOpacity;
            set => SetProperty(ref _isEditingOpacity, value);
        }
        
        public bool IsCropping
        {
            get => _isCropping;
            set => SetProperty(ref _isCropping, value);
        }
        
        public bool IsPicking
        {
            get => _isPicking;
            set => SetProperty(ref _isPicking, value);
        }

        /// <summary>
        /// Always true; raising a change on it is how this class asks the view to repaint after
        /// each visual change.
        /// </summary>
        public bool Redraw => true;
        
        private ISkiaBackgroundRenderer Renderer { get; set; }

        /// <summary>
        /// Null when the renderer does not implement ISkiaCameraRenderer; Initialize, OnApply and
        /// the picker dereference it directly, so they rely on that interface being present.
        /// </summary>
        private ISkiaCameraRenderer CameraRenderer => Renderer as ISkiaCameraRenderer;
        
        protected SkiaSceneExtended _skiaScene;
        public SkiaSceneExtended SkiaScene
        {
            get => _skiaScene;
            set => SetProperty(ref _skiaScene, value);
        }

        public BackgroundEditViewModel(
            IMvxNavigationService navigationService, 
            IDialogService dialogService, 
            IAnalyticsService analyticsService, 
            IFileSystem fileSystemService, 
            IMediaPickerService mediaPickerService,
            IMainThreadService mainThreadService) : base(navigationService)
        {
            _dialogService = dialogService;
            _analyticsService = analyticsService;
            _mediaPickerService = mediaPickerService;
            _fileSystemService = fileSystemService;
            _mainThreadService = mainThreadService;
        }

        public override async Task Initialize()
        {
            // Two separate clones are made: one stays as the undo template and one goes to the
            // renderer to be edited, so undo can always rebuild from an unedited copy.
            _originalBackground = Parameter?.OriginalResult?.Background?.Clone();
            _originalBackground?.InitialiseEditMode();
			
            Renderer = new OpenCloseShapeRenderer
            {
                IsDrawingVisible = true,
                Background = _originalBackground?.Clone(),
                CurrentEditMode = EditMode.Background,
                ScaledGridSupport = false
            };
            Renderer.Background?.InitialiseEditMode();
            CameraRenderer.Camera.IsBackgroundEdit = true;
            SkiaScene = new SkiaSceneExtended(Renderer) { MaxScale = 300000, MinScale = 150 };
            // Loads the measurement into the renderer with a projection reset before the first
            // draw.
            Renderer.OnDrawingDataChanged(new SkiaDrawingEventArgs { Measurement = Parameter?.Measurement,ResetProjection = true });
            CameraRenderer.Camera.IsBackgroundEdit = true;
            // Assigned explicitly so the setter hides the measurement box and informs the camera,
            // which the field initializer alone would not do.
            IsEditingBackground = true;
            
            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Subscribes only if the active camera is a CameraBackgroundEdit at this moment; the
            // matching unsubscribe in ViewDisappeared has to pair with it, or the handler would be
            // attached twice.
            if (CameraRenderer?.Camera?.ActiveCamera is CameraBackgroundEdit camera)
                camera.DidChange += OnCameraMatrixChanged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared(); 
            if (CameraRenderer?.Camera?.ActiveCamera is CameraBackgroundEdit camera)
                camera.DidChange -= OnCameraMatrixChanged;
        }

        /// <summary>
        /// Moves the background's edit transform by each camera matrix change, so panning or
        /// zooming in background mode moves the image.
        /// </summary>
        private void OnCameraMatrixChanged(object sender, SKMatrix e)
        {
            Renderer?.Background?.TransformEdit(e, false);
        }


        private void Draw(SKCanvas canvas, SKImageInfo info)
        {
            // Skips drawing until Initialize has created the renderer and the scene.
            if (Renderer == null || _skiaScene == null)
                return;

            // Image info is set before rendering so the renderer works with the current surface
            // size.
            Renderer.ImageInfo = info;
            _skiaScene.Render(canvas); 
        }

        private void OnCanvasResizedCommand(int width, int height) => Reset(width, height);
        /// <summary>
        /// Resets the scene to the new canvas size and builds a view state from the negated
        /// background angle; a background at +0.3 rad gives a view angle of -0.3. _skiaScene is not
        /// null-checked, so Initialize must run before the first resize.
        /// </summary>
        private void Reset(int width, int height)
        {
            _canvasWidth = width;
            _canvasHeight = height;
            _skiaScene.Reset(width, height, false);
            // angle not valid until canvas is initialised
            var angleRadians = -(Renderer?.Background?.Matrix.GetAngleInRadians() ?? 0);
            _setupViewState = ViewInformation.CreateWithAngle(angleRadians);
            
            CameraRenderer?.SetOrientation(_setupViewState);
        }

        /// <summary>
        /// Undoes measurement-layer rotation: the background is turned by minus its own matrix
        /// angle (0.3 rad gives a -0.3 rotation), and the view state returns to angle 0.
        /// </summary>
        private async Task OnMeasurementReset()
        {
            var angleRadians = -(Renderer?.Background?.Matrix.GetAngleInRadians() ?? 0);
            Renderer?.Background?.TransformEdit(SKMatrix.CreateRotation(angleRadians), false);

            _setupViewState = ViewInformation.CreateWithAngle(0);
            CameraRenderer?.SetOrientation(_setupViewState);

            await RaisePropertyChanged(() => Redraw);
        }

        /// <summary>
        /// Ends crop and opacity modes first, then refreshes ImageSelected and the command states,
        /// repaints, and raises BackgroundReset on the main thread.
        /// </summary>
        private async Task OnImageChanged()
        {
            await SetIsCropping(false);
            await SetIsEditingOpacity(false);
            await RaisePropertyChanged(() => ImageSelected);
            _addImageCommand?.RaiseCanExecuteChanged();
            _changeImageCommand?.RaiseCanExecuteChanged();
            _deleteImageCommand?.RaiseCanExecuteChanged();
            await RaisePropertyChanged(() => Redraw);
            await MainThread.InvokeOnMainThreadAsync(() => { BackgroundReset?.Invoke(this, EventArgs.Empty); });
        }

        /// <summary>
        /// The value is stored as given, with no range check; with no background nothing is stored,
        /// but a repaint is still requested.
        /// </summary>
        private async Task SetBackgroundImageOpacity(float opacity)
        {
            if (Renderer?.Background != null) 
                Renderer.Background.Opacity = opacity;
            await RaisePropertyChanged(() => Redraw);
        }
        
        /// <summary>
        /// Adding and changing an image share the same picker flow; only the analytics event
        /// differs.
        /// </summary>
        private Task OnAddImageCommand()
        { 
            AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Requested}");
            return DoMediaPickerAsync();
        }
        
        private Task OnChangeImageCommand()
        { 
            AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Change_Image_Requested}");
            return DoMediaPickerAsync(); 
        }

        /// <summary>
        /// IsPicking stops a second pick from starting while one is running, and the finally block
        /// clears it whatever the outcome.
        /// </summary>
        private async Task DoMediaPickerAsync()
        {
            if (IsPicking)  
                return;

            try
            {
                IsPicking = true;

                // The whole pick and image update runs on the main thread through the injected
                // service.
                await _mainThreadService.InvokeOnMainThreadAsync(async () =>
                {
                    // The picker reports its status through the callback; since the default is
                    // Success, a picker that never calls back counts as a success.
                    PickerResult photoResult = PickerResult.Success;
                    var photo = await _mediaPickerService.PickPhoto(TempImgLocation, (e) => photoResult = e);
                    try
                    {
                        switch (photoResult)
                        {
                            case PickerResult.NotSupported:
                                AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Failed}");
                                await ShowPickerFailed(
                                    Localisation.Edit_Background_Picker_Fail_Unsupported_Title,
                                    Localisation.Edit_Background_Picker_Fail_Unsupported_Body);
                                break;
                            case PickerResult.PermissionDenied:
                                AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Failed}");
                                await ShowPickerFailed(
                                    Localisation.Edit_Background_Picker_Fail_Permission_Title,
                                    Localisation.Edit_Background_Picker_Fail_Permission_Body);
                                break;
                            case PickerResult.Error:
                                AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Failed}");
                                await ShowPickerFailed();
                                break;
                            case PickerResult.Success:
                                // Uses the 2D camera's screen rotation, or 0 when the active
                                // camera is not a Camera2D.
                                var existingRotation = (CameraRenderer.Camera.ActiveCamera as Camera2D)?.ScreenRotation ?? 0;

                                // Reuses the current background object when there is one, and
                                // otherwise creates a new one; assigning it back is what installs
                                // a new background in the renderer.
                                var background = Renderer.Background ?? new();
                                background.Encode(photo, CameraRenderer.Camera, existingRotation); 
                                background.InitialiseEditMode(); 
                                Renderer.Background = background;

                                AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Successful}");
                                 
                                await OnImageChanged();
                                break;
                            // Any status not listed above is logged as a cancelled pick.
                            default:
                                // cancelled
                                AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Cancelled}");
                                break;
                        }
                    }
                    finally
                    {
                        // The picked photo is disposed after every outcome, including when
                        // encoding throws.
                        photo?.Dispose();
                    }
                });

            }
            catch (Exception e)
            {
                // An exception from the pick or from encoding is logged and shown as the generic
                // failure dialog instead of being passed on.
                AnalyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Add_Image_Failed}");
                Logger.Singleton.Error("BackgroundEditViewModel", "Error processing background image data " + e.Message);
                Logger.Singleton.LogException(e);
                await ShowPickerFailed();
            }
            finally
            {
                IsPicking = false;
                try
                {
                    // File.Delete does not throw when the file is missing, so cancelled or failed
                    // picks pass through here quietly; other errors are logged only.
                    System.IO.File.Delete(TempImgLocation);
                }
                catch (Exception deleteEx)
                {
                    Logger.Singleton.Error("BackgroundEditViewModel", "Error when deleting the Temp background image " + deleteEx.Message);
                }
            }
        }

        /// <summary>
        /// Also called from SetIsCropping when a crop removes the whole image, so cancelling here
        /// leaves the image in place.
        /// </summary>
        private async Task OnDeleteImage()
        {
            _analyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Delete_Image_Requested}");

            // Only the confirm callback sets the flag, so cancelling or dismissing the dialog
            // keeps it false.
            var deleteConfirmed = false;
            await _dialogService.ShowConfirmationCancelAsync(
                Localisation.Edit_Background_Delete_Image_Dialog_Title,
                Localisation.Edit_Background_Delete_Image_Dialog_Message,
                Localisation.Common_Delete, 
                Localisation.Common_Cancel,
                DialogIcon.DeleteImage,
                () => { deleteConfirmed = true; return Task.CompletedTask; },
                null,
                Orientation.Horizontal, false, ButtonStyle.Positive);

            if (!deleteConfirmed)
            {
                _analyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Delete_Image_Cancelled}");
                return;
            }

            // Clearing the background makes ImageSelected false, which OnImageChanged then
            // publishes.
            Renderer.Background = null;
            await OnImageChanged();
            
            _analyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Delete_Image_Successful}");
        }
        
        private async Task OnApply()
        {
            // Leaving crop mode first applies any pending crop, so the matrix computed below
            // matches the cropped image.
            await SetIsCropping(false);
            await SetIsEditingOpacity(false);

            if (Renderer.Background != null)
            {
                var skiaCamera = CameraRenderer.Camera;
                // The clone is framed on the whole world bounds, so its inverse maps screen space
                // onto the full-world view while the live camera stays untouched.
                var cameraClone = skiaCamera.ActiveCamera.Clone();
                cameraClone.LookAt(skiaCamera.WorldBounds);

                // If either matrix cannot be inverted, the method returns without closing, so the
                // editor stays open and no result is sent.
                if (!Matrix4x4.Invert(cameraClone, out var screenToWorld))
                    return;

                // Composes the full-world screen-to-world mapping with the live camera; the
                // inverse of this product carries the background from the edited view into world
                // space.
                var worldToBackground = screenToWorld * skiaCamera.ActiveCamera;
         
                if (!Matrix4x4.Invert(worldToBackground, out var backgroundToWorld))
                    return;

                var cameraToBackgroundMatrix = backgroundToWorld.ToSKMatrix();
                var updatedBackgroundMatrix = Renderer.Background.EditMatrix;

                // align the background with the new camera rotation
                updatedBackgroundMatrix = updatedBackgroundMatrix.PostConcat(SKMatrix.CreateRotation(_setupViewState?.RotationPlanView ?? 0)); 
                
                // align the background with the new camera
                updatedBackgroundMatrix = updatedBackgroundMatrix.PostConcat(cameraToBackgroundMatrix);
                
                // remove user drawn roration as this is now incorporated into the universal rotation for the room
                updatedBackgroundMatrix = updatedBackgroundMatrix.PostConcat(SKMatrix.CreateRotation(-_setupViewState?.RotationPlanView ?? 0));
                    
                // set the result of our work
                Renderer.Background.Matrix = updatedBackgroundMatrix;
            }
            
            // A deleted image yields a null Background in the result; the measurement is passed
            // back unchanged.
            _analyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Applied_Changes}");

            var result = new BackgroundEditViewModelResult();
            result.Background = Renderer.Background;
            result.Result = Parameter?.Measurement;
            await CloseWithResult(result);
        }
        
        /// <summary>
        /// Undo depends on the current layer: in background mode it restores the original image,
        /// otherwise it resets the measurement rotation.
        /// </summary>
        private async Task OnUndoClicked()
        {
            _analyticsService.Track($"BackgroundEditViewModel - {(IsEditingBackground ? AnalyticsConstants.Background_Edit_Reset_Image_Requested : AnalyticsConstants.Background_Edit_Reset_Measurement_Requested)}");

            // As with delete, only the confirm callback sets this flag.
            var resetConfirmed = false;
            await _dialogService.ShowConfirmationCancelAsync(
                IsEditingBackground ? Localisation.Edit_Background_Reset_Image_Dialog_Title : Localisation.Edit_Background_Reset_Measurement_Dialog_Title,
                IsEditingBackground ? Localisation.Edit_Background_Reset_Image_Dialog_Message : Localisation.Edit_Background_Reset_Measurement_Dialog_Message,
                Localisation.Edit_Background_Reset_Image_Dialog_Confirm, 
                Localisation.Common_Cancel,
                DialogIcon.ResetImage,
                () => { resetConfirmed = true; return Task.CompletedTask; },
                null,
                Orientation.Horizontal, false, ButtonStyle.Positive);

            if (!resetConfirmed)
            {
                _analyticsService.Track($"BackgroundEditViewModel - {(IsEditingBackground ? AnalyticsConstants.Background_Edit_Reset_Image_Cancelled : AnalyticsConstants.Background_Edit_Reset_Measurement_Cancelled)}");
                return;
            }

            _analyticsService.Track($"BackgroundEditViewModel - {(IsEditingBackground ? AnalyticsConstants.Background_Edit_Reset_Image_Successful : AnalyticsConstants.Background_Edit_Reset_Measurement_Successful)}");

            if (IsEditingBackground)
            {
                var existingRotation = (CameraRenderer.Camera.ActiveCamera as Camera2D)?.ScreenRotation ?? 0;
                    
                // Restores a fresh clone so the template stays unedited for later undos; with no
                // original background this removes the image.
                Renderer.Background = _originalBackground?.Clone();
                // Refits the restored background to the current camera and screen rotation.
                Renderer.Background?.Reset(CameraRenderer.Camera, existingRotation);

                await OnImageChanged();
            }
            else
            {
                await OnMeasurementReset();
            }
        }

        private async Task OnSwapModeClicked(bool isBackground)
        {
            // Selecting the layer that is already active does nothing, so no analytics event is
            // sent.
            if(IsEditingBackground == isBackground)
                return;
            
            IsEditingBackground = isBackground;
            await RaisePropertyChanged(nameof(Redraw));
            // Switching layers ends crop mode, which applies any pending crop, and then ends
            // opacity editing.
            await SetIsCropping(false);
            await SetIsEditingOpacity(false);
            
            _analyticsService.Track($"BackgroundEditViewModel - {(IsEditingBackground ? AnalyticsConstants.Background_Edit_Selected_Background_Layer : AnalyticsConstants.Background_Edit_Selected_Measurement_Layer)}");
        }

        private async Task OnCropClicked()
        {
            // Toggles crop mode; turning it off applies the crop inside SetIsCropping.
            await SetIsCropping(!IsCropping);
            // ensure options are always swapped
            if(IsCropping)
                await SetIsEditingOpacity(false);
        }

        /// <summary>
        /// The early return makes sure the crop is applied only once, when crop mode actually
        /// changes from on to off.
        /// </summary>
        private async Task SetIsCropping(bool isCropping)
        {
            if (IsCropping == isCropping)
                return;

            IsCropping = isCropping;

            if (!isCropping && Renderer?.Background?.Image != null)
            {
                // Example: a 1000x800 image with a clip region of (100,50,1200,700) gives a crop
                // of (100,50,1000,700), which differs from the image rect and is not empty.
                var imageRect = new SKRect(0, 0, Renderer.Background.Image.Width, Renderer.Background.Image.Height);
                var cropRect = SKRect.Intersect(imageRect, Renderer.Background.EditClipRegion);
                
                // if no changes, don't do anything (save time!)
                if (cropRect != imageRect)
                {
                    // image fully cropped & no longer viable
                    if (cropRect.IsEmpty)
                    {
                        await OnDeleteImage();
                    }
                    else
                    {
                        // resize image to new ROI
                        Renderer.Background.Crop(new SKRectI((int) cropRect.Left, (int) cropRect.Top,
                            (int) cropRect.Right, (int) cropRect.Bottom));

                        // Since / binds tighter than ??, the fallback is 1 / CanvasScale; the
                        // background is non-null here, so the edit matrix scale is what gets used.
                        var scale = Renderer?.Background?.EditMatrix.GetScale() ?? 1f / CameraRenderer.Camera.CanvasScale;
                        var angle = Renderer?.Background?.EditMatrix.GetAngleInRadians() ?? 0;

                        // The trimmed left and top margins are scaled into edit space, floored at
                        // 0, and then rotated by the image angle; with scale 0.5 and angle 0, a
                        // 100,50 margin becomes a translation of 50,25, which keeps the kept
                        // pixels where they were on screen.
                        var originalDistanceFromOrigin =
                            new Vector2(System.MathF.Max(0, cropRect.Left * scale), System.MathF.Max(0, cropRect.Top * scale));
                        var updatedDistanceFromOrigin = 
                            originalDistanceFromOrigin.Rotate(angle);

                        // geometry has moved, adjust necessary
                        var correctionMatrix = SKMatrix.CreateTranslation(updatedDistanceFromOrigin.X, updatedDistanceFromOrigin.Y);
                        Renderer?.Background?.TransformEdit(correctionMatrix, false);
                    }
                }
            }
            
            // A repaint is requested whether or not a crop happened.
            await RaisePropertyChanged(() => Redraw);
            
            _analyticsService.Track($"BackgroundEditViewModel - {(IsCropping ? AnalyticsConstants.Background_Edit_Crop_Started : AnalyticsConstants.Background_Edit_Crop_Ended)}");
        }

        private async Task OnOpacityClicked()
        {
            // Analytics reports the state after the toggle, so the event names the mode just
            // entered or left.
            await SetIsEditingOpacity(!IsEditingOpacity);
            _analyticsService.Track($"BackgroundEditViewModel - {(IsEditingOpacity ? AnalyticsConstants.Background_Edit_Opacity_Change_Started : AnalyticsConstants.Background_Edit_Opacity_Change_Ended)}");
        }

        /// <summary>
        /// Stored without a change check; turning opacity on ends crop mode and applies its crop,
        /// while turning it off does nothing else.
        /// </summary>
        private async Task SetIsEditingOpacity(bool isEditingOpacity)
        {
            IsEditingOpacity = isEditingOpacity;
            if(IsEditingOpacity)
                await SetIsCropping(false);
        }
        
        /// <summary>
        /// With no background this returns before any repaint or analytics.
        /// </summary>
        private async Task RotateClockwise()
        {
            if (Renderer?.Background == null)
                return;
            
            // A quarter turn in radians about the image centre; a 400x300 image turns about
            // 200,150, and in Skia's y-down space a positive angle turns clockwise on screen.
            var rotate = SKMatrix.CreateRotation((float)System.Math.PI / 2, Renderer.Background.Image.Width / 2f, Renderer.Background.Image.Height / 2f);
            Renderer?.Background?.TransformEdit(rotate, true);
            await RaisePropertyChanged(() => Redraw);
            
            _analyticsService.Track($"BackgroundEditViewModel - {AnalyticsConstants.Background_Edit_Background_Rotated}");
        }
        
        /// <summary>
        /// Every failure dialog waits a fixed 1000 ms first; a null title or body falls back to the
        /// generic unexpected-error text.
        /// </summary>
        private async Task ShowPickerFailed(string title = null, string subtitle = null)
        {
            await Task.Delay(1000);
            await _dialogService.ShowOkAsync(
                title ?? Localisation.Measurement_Unexpected_Error_Dialog_Title, 
                subtitle ?? Localisation.Measurement_Unexpected_Error_Dialog_Body,
                DialogIcon.Error);
        }
    }
}
