/*
 * Replays a stored measurement result step by step and draws the floor plan it produces on a Skia
 * canvas. Initialize creates a replay-mode renderer and scene, subscribes to the controller's
 * drawing, floor-plan and failure events, starts replay at point 1 and feeds the result to the
 * controller. The controller's events then update the renderer, the status text and the redraw
 * signal. Prev and Next step the processing bridge and resubmit the result; both stay disabled
 * while IsBusy until a floor-plan or failure event clears it. A finishing ViewDestroy
 * unsubscribes, ends replay and disposes the controller.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SkiaSharp;
using SytaRia.Model.EventArgs;
using Wall = SytaRia.Model.Outputs.Walls.Wall;

namespace SolsaVel.Core.ViewModels.Measurement.Internal;

public class MeasurementReplayViewModel : BaseViewModel<MeasurementResult>, ISkiaSelectableViewModel
{
    private ISkiaMeasurementController _skiaMeasurementController;

    private IMvxCommand<SKPoint> _canvasSingleTapCommand;
    private IMvxCommand _canvasDoubleTapCommand;

    /// <summary>
    /// Last canvas size seen by Draw; the resets after double-tap and after new floor-plan data
    /// reuse it.
    /// </summary>
    private SKImageInfo _imageInfo;

    /// <summary>
    /// Null until the first floor-plan event; selection getters and arrow commands do nothing until
    /// it is set.
    /// </summary>
    private FloorPlanEventArgs _currentFloorPlanData;
    
    public MeasurementReplayViewModel(ISkiaMeasurementController skiaMeasurementController, IMvxNavigationService navigationService) : base(navigationService)
    {
        _skiaMeasurementController = skiaMeasurementController;
        // Status text shown before Initialize replaces it with the processing message.
        _currentText = "No Floorplan Data";
    }

    protected override bool CloseOnRestoreFromProcessDeath => true;

    /// <summary>
    /// Constant value; this class raises PropertyChanged for it whenever the canvas needs
    /// repainting.
    /// </summary>
    public bool Redraw => true;

    public GestureMode GestureMode => GestureMode.Camera;

    public IMvxCommand<SKPoint> CanvasSingleTapCommand
        => _canvasSingleTapCommand ??= new MvxCommand<SKPoint>(OnSingleTap);

    public IMvxCommand CanvasDoubleTapCommand
        => _canvasDoubleTapCommand ??= new MvxCommand<SKPoint>(OnCanvasDoubleTapCommand);

    private ISkiaRenderer Renderer { get; set; }
    
    /// <summary>
    /// These casts of Renderer yield null when it does not implement the interface, which is why
    /// callers use null-conditional access.
    /// </summary>
    private ISkiaFloorPlanRenderer FloorPlanRenderer => Renderer as ISkiaFloorPlanRenderer;
    
    private ISkiaAnimateableRenderer AnimateableRenderer => Renderer as ISkiaAnimateableRenderer;
    
    private ISkiaTappableRenderer TappableRenderer => Renderer as ISkiaTappableRenderer;
    
    private FloorPlanEventArgs CurrentFloorPlanData => _currentFloorPlanData;

    /// <summary>
    /// Fixed at -1: replay exposes no point, edge or path selection.
    /// </summary>
    public int SelectedPoint => -1;

    public int SelectedEdge => -1;

    public int SelectedPath => -1;

    public Wall CurrentSelection => TappableRenderer?.CurrentSelection;

    private IMvxCommand<Tuple<SKCanvas, SKImageInfo>> _onDrawCommand;

    public IMvxCommand<Tuple<SKCanvas, SKImageInfo>> OnDrawCommand
        => _onDrawCommand ??= new MvxCommand<Tuple<SKCanvas, SKImageInfo>>(t => Draw(t.Item1, t.Item2));
    
    private IMvxCommand<Tuple<int,int>> _canvasResizeCommand;

    public IMvxCommand<Tuple<int,int>> CanvasResizeCommand
        => _canvasResizeCommand ??= new MvxCommand<Tuple<int, int>>((t) => OnCanvasResizedCommand(t.Item1, t.Item2));

    private IMvxCommand _leftArrowCommand;
    private IMvxCommand _rightArrowCommand;
    private IMvxCommand _prevPointCommand;
    private IMvxCommand _nextPointCommand;
    
    public IMvxCommand LeftArrowCommand
        => _leftArrowCommand ??= new MvxCommand(OnLeftArrowTapped);

    public IMvxCommand RightArrowCommand
        => _rightArrowCommand ??= new MvxCommand(OnRightArrowTapped);

    /// <summary>
    /// Prev and Next cannot run while a step is being processed; the IsBusy setter re-queries their
    /// CanExecute.
    /// </summary>
    public IMvxCommand PrevPointCommand
        => _prevPointCommand ??= new MvxCommand(OnPrevPointCommand, () => !IsBusy);

    public IMvxCommand NextPointCommand
        => _nextPointCommand ??= new MvxCommand(OnNextPointCommand, () => !IsBusy);

    private string _currentText;
    
    public string CurrentText
    {
        get => _currentText;
        set => SetProperty(ref _currentText, value);
    }

    private SkiaSceneExtended _skiaScene;

    public SkiaSceneExtended SkiaScene
    {
        get => _skiaScene;
        set => SetProperty(ref _skiaScene, value);
    }
    
    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            SetProperty(ref _isBusy, value);
            PrevPointCommand?.RaiseCanExecuteChanged();
            NextPointCommand?.RaiseCanExecuteChanged();
        }
    }
    
    /// <summary>
    /// The renderer is built before the scene because the scene takes it. Handlers are attached
    /// before SetResult so that the first results are received. Each -= before += keeps a single
    /// subscription, since ViewCreated repeats the same pairs.
    /// </summary>
    public override Task Initialize()
    {
        IsBusy = true;
        CurrentText = "Processing...";
        SetupSkiaRenderer();
        BuildSkiaSceneAndData();
        _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
        _skiaMeasurementController.OnDrawingDataChanged += OnDrawingDataChanged;
        _skiaMeasurementController.OnFloorPlanDataChanged -= OnFloorPlanDataChanged;
        _skiaMeasurementController.OnFloorPlanDataChanged += OnFloorPlanDataChanged;
        _skiaMeasurementController.OnFloorPlanFailure -= OnFloorPlanFailure;
        _skiaMeasurementController.OnFloorPlanFailure += OnFloorPlanFailure;
        _skiaMeasurementController.ProcessingBridge.ReplayActive = true;
        // Replay starts at point 1, which the status text shows as "Step 1 of N".
        _skiaMeasurementController.ProcessingBridge.CurrentPoint = 1;
        _skiaMeasurementController.SetResult(Parameter, false);
        return base.Initialize();
    }

    /// <summary>
    /// Re-attaches the handlers when the view is created again; removing first keeps at most one
    /// subscription per event.
    /// </summary>
    public override void ViewCreated()
    {
        base.ViewCreated();
        _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
        _skiaMeasurementController.OnDrawingDataChanged += OnDrawingDataChanged;
        _skiaMeasurementController.OnFloorPlanDataChanged -= OnFloorPlanDataChanged;
        _skiaMeasurementController.OnFloorPlanDataChanged += OnFloorPlanDataChanged;
        _skiaMeasurementController.OnFloorPlanFailure -= OnFloorPlanFailure;
        _skiaMeasurementController.OnFloorPlanFailure += OnFloorPlanFailure;
    }

    public override void ViewDestroy(bool viewFinishing = true)
    {
        // On a non-finishing destroy, the subscriptions, replay mode and controller are all kept
        // for the next view.
        if (viewFinishing)
        {
            _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
            _skiaMeasurementController.OnFloorPlanDataChanged -= OnFloorPlanDataChanged;
            _skiaMeasurementController.OnFloorPlanFailure -= OnFloorPlanFailure;
            _skiaMeasurementController.ProcessingBridge.ReplayActive = false;
            // The result is resubmitted after replay is switched off and before the controller is
            // disposed.
            _skiaMeasurementController.SetResult(Parameter, false);
            _skiaMeasurementController.Dispose();
        }
        base.ViewDestroy(viewFinishing);
    }

    private void SetupSkiaRenderer()
    {
        // Any earlier renderer is disposed before it is replaced.
        Renderer?.Dispose();
        Renderer = null;
        Renderer = new FloorPlanRenderer
        {
            MeasurementInProgress = false,
            InReplayMode = true
        };
        
        if (AnimateableRenderer != null)
        {
            // Each animation tick requests a repaint.
            AnimateableRenderer.OnAnimationTick += (_, _) => RaisePropertyChanged(() => Redraw);
        }
    }

    private void BuildSkiaSceneAndData()
    {
        // Clearing the data makes the selection commands wait for fresh floor-plan output; the
        // scene is rebuilt before the controller resets.
        _currentFloorPlanData = null;
        BuildSkiaScene();
        _skiaMeasurementController.Reset();
    }

    private void BuildSkiaScene()
    {
        // Zoom is limited to scales between 150 and 300000, with gestures in camera mode.
        SkiaScene = new SkiaSceneExtended(Renderer)
        {
            MaxScale = 300000,
            MinScale = 150,
            SkiaGestureMode = GestureMode
        };
    }

    private void Draw(SKCanvas canvas, SKImageInfo info)
    {
        if (Renderer == null)
            return;
        
        if (_skiaScene == null)
            return;
        
        // Stored so that later resets use the size of the canvas actually drawn.
        _imageInfo = info;
        Renderer.ImageInfo = info;
        _skiaScene.Render(canvas);
    }

    /// <summary>
    /// A double tap handles the tap, then resets the scene to the last drawn size.
    /// </summary>
    private void OnCanvasDoubleTapCommand(SKPoint point)
    {
        OnTap(point);
        Reset();
    }
    
    private void OnSingleTap(SKPoint point)
    {
        OnTap(point);
    }

    private void OnTap(SKPoint viewPoint)
    {
        // Selections are captured before the tap so that a repaint is requested only when the
        // wall, room or label selection changes.
        var beforeWallSelection  = TappableRenderer?.CurrentSelection;
        var beforeRoomSelection  = TappableRenderer?.CurrentRoomSelection;
        var beforeLabelSelection = TappableRenderer?.CurrentLabelSelection;
        
        // Taps arrive in view coordinates and are mapped to canvas coordinates before hit testing.
        var point = _skiaScene.GetCanvasPointFromViewPoint(viewPoint);
        TappableRenderer?.OnDrawingTapped(point);

        if (beforeWallSelection !=  TappableRenderer?.CurrentSelection || 
            beforeRoomSelection != TappableRenderer?.CurrentRoomSelection ||
            beforeLabelSelection != TappableRenderer?.CurrentLabelSelection)
            RaisePropertyChanged(() => Redraw);
    }
    private void Reset()
    {
        Reset(_imageInfo.Width, _imageInfo.Height);
    }

    private void OnCanvasResizedCommand(int width, int height)
    {
        // Only a width change resets the scene: 1080x1920 to 1080x1800 keeps the current view,
        // while 1080x1920 to 1920x1080 resets it.
        if (_imageInfo.Width != width)
            Reset(width, height);
    }
    
    private void Reset(int width, int height)
    {
        _skiaScene.Reset(width, height, true);
    }
    
    private void OnDrawingDataChanged(object sender, SkiaDrawingEventArgs e)
    {
        Renderer?.OnDrawingDataChanged(e);
        RaisePropertyChanged(() => Redraw);
    }

    private void OnFloorPlanFailure(object sender, string error)
    {
        // Example status: step 3 of 10 with an error shows "Step 3 of 10" with the error text on
        // the next line; clearing IsBusy re-enables stepping.
        CurrentText = $"Step {_skiaMeasurementController.ProcessingBridge.CurrentPoint} of {_skiaMeasurementController.ProcessingBridge.TotalPoints}\n{error}";
        RaisePropertyChanged(() => Redraw);
        IsBusy = false;
    }
    
    /// <summary>
    /// Stores the data, updates the step text, passes it to the renderer, resets the scene to the
    /// last drawn size, repaints and then clears IsBusy.
    /// </summary>
    private void  OnFloorPlanDataChanged(object sender, FloorPlanEventArgs e)
    {
        _currentFloorPlanData = e;
        
        CurrentText = $"Step {_skiaMeasurementController.ProcessingBridge.CurrentPoint} of {_skiaMeasurementController.ProcessingBridge.TotalPoints}";
        
        FloorPlanRenderer?.OnFloorPlanChanged(e);
        
        Reset(_imageInfo.Width, _imageInfo.Height);
        
        RaisePropertyChanged(() => Redraw);
        
            IsBusy = false;
    }

    public string GetSelectedTitle()
    {
        if (CurrentFloorPlanData == null) 
            return string.Empty;
            
        return TappableRenderer?.GetSelectedTitle() ?? string.Empty;
    }

    public string[] GetSelectedData()
    {

        if (CurrentFloorPlanData == null)
        {
            // Callers always get four entries, which are all null when there is no floor-plan data
            // yet.
            return new string[4];
        }

        return TappableRenderer?.GetSelectedData() ?? new string[4];
    }
    
    private void OnLeftArrowTapped()
    {
        if (CurrentFloorPlanData == null) 
            return;
            
        // The left arrow passes false and the right arrow passes true to the renderer's selection
        // stepping.
        TappableRenderer?.IncrementSelection(false);
        RaisePropertyChanged(() => Redraw);
    }

    private void OnRightArrowTapped()
    {
        if (CurrentFloorPlanData == null) 
            return;
            
        TappableRenderer?.IncrementSelection(true);
        RaisePropertyChanged(() => Redraw);
    }

    private void OnPrevPointCommand()
    {
        // IsBusy stays set until the controller raises a floor-plan or failure event for the
        // resubmitted result.
        IsBusy = true;
        CurrentText = "Processing...";
        _skiaMeasurementController.ProcessingBridge.Prev();
        // Keeps the renderer's replay index in step with the bridge's current point before the
        // result is resubmitted.
        FloorPlanRenderer.ReplayIndex = _skiaMeasurementController.ProcessingBridge.CurrentPoint;
        _skiaMeasurementController.SetResult(Parameter, false);
    }

    private void OnNextPointCommand()
    {
        IsBusy = true;
        CurrentText = "Processing...";
        _skiaMeasurementController.ProcessingBridge.Next();
        FloorPlanRenderer.ReplayIndex = _skiaMeasurementController.ProcessingBridge.CurrentPoint;
        _skiaMeasurementController.SetResult(Parameter, false);
    }
}
