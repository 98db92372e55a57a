/*
 * Drives an interactive 3D view of a loaded surface mesh. SetModelData takes the primary
 * IGLModelData, builds a fresh camera and a set of helper meshes derived from it (grid, clipping
 * and ground planes, cut, fill and depth meshes, plus an optional stockpile base), then fits the
 * view once SetViewDimensions has supplied a non-zero size. All these meshes live in one world
 * array, so touch gestures and orientation setters apply the same rotation, scale or matrix to
 * every element and keep them aligned. The cut level moves the clipping plane and, depending on
 * the RenderMode flags, starts depth, cut-and-fill or stockpile volume calculations. Views are
 * told to repaint through RequestRedraw and to reload meshes through RequestRebuild.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.SkiaLib;
using MvvmCross.ViewModels;
using SolsaVel.Core.SurfaceMesh;
using SkiaScene.TouchManipulation;
using BravaFen.Delaunay;
using BravaFen;
using TouchTracking;

namespace SolsaVel.Core.SurfaceMesh
{
    public class SurfaceModel : MvxNotifyPropertyChanged, IDisposable
    {
        IGLModelData _model;
        IGLModelData _grid;
        IGLModelData _clippingPlane;
        IGLModelData _groundPlane;
        IGLModelData _cutMesh;
        IGLModelData _fillMesh;
        IGLModelData _depthMesh;
        IGLModelData _stockPileBaseMesh;
        SkiaSceneTouchGestureRecognizer _touchGestureHandler;
        /// <summary>
        /// Smaller of the view width and height, set by SetViewDimensions. While it is zero,
        /// SetupViewProjection does nothing. Pan and pinch deltas are divided by it to make them
        /// relative to the view.
        /// </summary>
        float _size;
        (float, float) _dimensions;
        /// <summary>
        /// Screen density from SetViewDimensions; pan displacements are multiplied by it before
        /// being turned into rotation.
        /// </summary>
        float _density;
        /// <summary>
        /// Base of the logarithmic curve that maps a normalised slider value to a cut level and
        /// back.
        /// </summary>
        const int _logScale = 30;
        RenderMode _mode = RenderMode.Normal;
        /// <summary>
        /// Each of these sources is replaced on every new calculation of its kind, and the previous
        /// one is cancelled first.
        /// </summary>
        CancellationTokenSource _volumeCancellationSource;
        CancellationTokenSource _stockpileCancellationSource;
        float _depthVolume;
        float _cutVolume;
        float _fillVolume;
        float _netVolume;
        /// <summary>
        /// The height last requested through SetCutLevel, kept unclamped; volume calculations read
        /// this value.
        /// </summary>
        float _cutLevel;
        float _minHeight;
        float _maxHeight;
        float _gridSize;
        /// <summary>
        /// The cut level clamped to ±GridSize/2. This is where the clipping plane currently sits,
        /// so SetCutLevel moves the plane only by the difference from it.
        /// </summary>
        float _clampedCutLevel;
        MvxInteraction _requestRedraw = new MvxInteraction();
        MvxInteraction _requestRebuild = new MvxInteraction();

        /// <summary>
        /// Flags that are combined; the default Pinch value enables all three.
        /// </summary>
        [Flags]
        public enum PinchMode
        {
            None = 0,
            Zoom = 1,
            Rotate = 2,
            Translate = 4
        }

        /// <summary>
        /// Flags, so a mode can combine several values. Volume calculations and IsDefaultMode test
        /// individual bits.
        /// </summary>
        [Flags]
        public enum RenderMode
        {
            Normal = 1,
            CutFill = 2,
            Depth = 4,
            PDF = 8,
            Greyscale = 16,
            Stockpile = 32
        }
        
        /// <summary>
        /// Error of the first world element that reports one; null when none does or when no model
        /// is loaded yet.
        /// </summary>
        public Exception Error => _world?.FirstOrDefault(x => x.Error != null)?.Error;
        public PinchMode Pinch { get; set; } = PinchMode.Zoom | PinchMode.Rotate | PinchMode.Translate;

        /// <summary>
        /// Simulate free 3d rotation, without roll. This will override pinch mode rotation.
        /// </summary>
        /// <value><c>true</c> if simulate free 3d rotation; otherwise, <c>false</c>.</value>
        public bool SimulateFree3DRotation { get; set; } = true;

        public event TapEventHandler OnSurfaceTap;

        public IGLModelData Model { get => _model; private set => SetProperty(ref _model, value); }
        public IGLModelData Grid { get => _grid; private set => SetProperty(ref _grid, value); }
        public IGLModelData ClippingPlane { get => _clippingPlane; private set => SetProperty(ref _clippingPlane, value); }
        public IGLModelData GroundPlane { get => _groundPlane; private set => SetProperty(ref _groundPlane, value); }
        public IGLModelData CutMesh { get => _cutMesh; private set => SetProperty(ref _cutMesh, value); }
        public IGLModelData FillMesh { get => _fillMesh; private set => SetProperty(ref _fillMesh, value); }
        public IGLModelData DepthMesh { get => _depthMesh; private set => SetProperty(ref _depthMesh, value); }
        public IGLModelData StockPileBaseMesh { get => _stockPileBaseMesh; private set => SetProperty(ref _stockPileBaseMesh, value); }

        public SkiaSceneTouchGestureRecognizer GestureRecognizer { get => _touchGestureHandler; private set => SetProperty(ref _touchGestureHandler, value); }
        public Camera3D Camera { get; private set; } = new CameraSurface();
        public float DepthVolume { get => _depthVolume; private set => SetProperty(ref _depthVolume, value); }
        public float CutVolume { get => _cutVolume; private set => SetProperty(ref _cutVolume, value); }
        public float FillVolume { get => _fillVolume; private set => SetProperty(ref _fillVolume, value); }
        public float NetVolume { get => _netVolume; private set => SetProperty(ref _netVolume, value); }
        /// <summary>
        /// The setter raises the change notification on every assignment, without an equality
        /// check.
        /// </summary>
        public float CutLevel
        {
            get => _cutLevel;
            private set
            {
                _cutLevel = value;
                RaisePropertyChanged(() => CutLevel);
            }
        }

        public float MinHeight { get => _minHeight; private set => SetProperty(ref _minHeight, value); }

        public float MaxHeight { get => _maxHeight; private set => SetProperty(ref _maxHeight, value); }

        public float GridSize { get => _gridSize; private set => SetProperty(ref _gridSize, value); }

        /// <summary>
        /// IsDefaultMode is derived from Mode, so its notification is raised alongside.
        /// </summary>
        public RenderMode Mode
        {
            get => _mode;
            set
            {
                SetProperty(ref _mode, value);
                RaisePropertyChanged(() => IsDefaultMode);
            }
        }

        /// <summary>
        /// True only when Normal is set and neither Depth nor CutFill is set; SetModelData uses the
        /// same test.
        /// </summary>
        public bool IsDefaultMode => Mode.HasFlag(RenderMode.Normal) && !Mode.HasFlag(RenderMode.Depth) && !Mode.HasFlag(RenderMode.CutFill);

        /// <summary>
        /// Every non-null mesh built by BuildWorld. It stays empty until SetModelData runs, so
        /// gestures and orientation calls do nothing before then.
        /// </summary>
        IGLModelData[] _world = Array.Empty<IGLModelData>();

        public MvxInteraction RequestRedraw => _requestRedraw;

        public MvxInteraction RequestRebuild => _requestRebuild;

        /// <summary>
        /// Constructor for an empty model created from a surface
        /// </summary>
        /// <param name="mode">Mode.</param>
        public SurfaceModel(RenderMode mode = RenderMode.Normal)
        {
            // Handlers are attached here and detached in Dispose.
            GestureRecognizer = new SkiaSceneTouchGestureRecognizer();
            GestureRecognizer.OnPan += TouchHandler_OnPan;
            GestureRecognizer.OnPinch += TouchHandler_OnPinch;
            GestureRecognizer.OnSingleTap += TouchHandler_OnTap;
            GestureRecognizer.OnDoubleTap += TouchHandler_OnDoubleTap;

            // Only the mode is set here; Model stays null until SetModelData is called.
            Mode = mode;
        }

        /// <summary>
        /// Constructor for a model created from a surface model.
        /// </summary>
        /// <param name="measurementModel">Model.</param>
        public SurfaceModel(IGLModelData measurementModel) : this(measurementModel.RenderMode)
        {
            Mode = measurementModel.RenderMode;
            SetModelData(measurementModel);
        }

        /// <summary>
        /// StockPileBaseMesh must be set before BuildWorld runs so it joins the world array;
        /// SetModelData assigns it again before building.
        /// </summary>
        public SurfaceModel(IGLModelData measurementModel, IGLModelData stockpileBaseModel) : this(measurementModel.RenderMode)
        {
            Mode = measurementModel.RenderMode;
            StockPileBaseMesh = stockpileBaseModel;
            SetModelData(measurementModel, stockpileBaseModel);
        }

        /// <summary>
        /// Disposes the cancellation sources and detaches the gesture handlers. After this,
        /// GestureRecognizer is null.
        /// </summary>
        public void Dispose()
        {
            _volumeCancellationSource?.Dispose();
            _stockpileCancellationSource?.Dispose();
            if (GestureRecognizer != null)
            {
                GestureRecognizer.OnPan                -= TouchHandler_OnPan;
                GestureRecognizer.OnPinch              -= TouchHandler_OnPinch;
                GestureRecognizer.OnSingleTap          -= TouchHandler_OnTap;
                GestureRecognizer.OnDoubleTap          -= TouchHandler_OnDoubleTap;
                GestureRecognizer                      = null;
            }
        }
        
        /// <summary>
        /// Wraps the error in a model via BravodexResultGLModelData.Create and loads it like normal
        /// data. Any failure while doing so is logged and not rethrown.
        /// </summary>
        public void SetException(Exception error)
        {
            try
            {
                SetModelData(BravodexResultGLModelData.Create(error));
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(SurfaceModel), $"Error settings surface model {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
        }
  
        /// <summary>
        /// Order matters. Model must be set before BuildWorld, because every helper mesh is built
        /// from it. BuildWorld must run before SetupViewProjection, which reads Grid and the
        /// planes.
        /// </summary>
        public void SetModelData(IGLModelData data, IGLModelData stockpileBaseMesh = null)
        {
            Model = data;
            Mode = data.RenderMode;
            StockPileBaseMesh = stockpileBaseMesh;
            BuildCamera();
            BuildWorld();
            SetupViewProjection();
            
            // In plain Normal mode, the cut plane starts at the surface's lowest height. MinHeight
            // is already known because BuildWorld computed it.
            if (Mode.HasFlag(RenderMode.Normal) && !Mode.HasFlag(RenderMode.Depth) && !Mode.HasFlag(RenderMode.CutFill))
            {
                SetCutLevel(MinHeight);
            }
            RequestRebuild?.Raise();
            Refresh();
        }


        /// <summary>
        /// Lets the model re-prepare itself for the current mode, then asks the view to repaint.
        /// </summary>
        public void Refresh()
        {
            Model?.Refresh(Mode);
            RequestRedraw?.Raise();
        }

        /// <summary>
        /// Model matrix of the primary mesh, or null when no model is loaded.
        /// </summary>
        public Matrix4x4? GetOrienationMatrix() => Model?.ModelData?.M;

        /// <summary>
        /// Copies one matrix onto every world element so the helpers stay aligned with the surface;
        /// a null matrix is ignored.
        /// </summary>
        public void SetOrientationMatrix(Matrix4x4? modelMatrix)
        {
            if (modelMatrix == null) return;

            foreach (var model in _world)
            {
                if (model?.ModelData != null) model.ModelData.M = modelMatrix.GetValueOrDefault();
            }
            
            Redraw();
        }
        
        public void SetOrientation(Matrix4x4? source, bool rotationOnly = true)
        {
            if (!source.HasValue) return;

            // If the matrix cannot be decomposed, nothing changes. The translation part is always
            // discarded.
            if (!Matrix4x4.Decompose(source.Value, out var scale, out var rotation, out _)) return;
            
            _world?.ForEach(x =>
            {
                // rotationOnly keeps each element's current scale; otherwise the source scale is
                // applied too.
                if (rotationOnly)
                    x?.ModelData?.SetRotation(rotation);
                else
                {
                    if (x == null) return;
                    x.ModelData?.SetRotationAndScale(rotation, scale);
                }
            });
            
            Redraw();
        }
        
        public void SetViewDimensions(float viewWidth, float viewHeight, float density)
        {
            // Skips the setup when nothing changed within the Approx tolerance, so repeated layout
            // passes do not reset the view.
            if (viewWidth.Approx(_dimensions.Item1) && viewHeight.Approx(_dimensions.Item2) && density.Approx(_density))
                return;
            _dimensions = (viewWidth, viewHeight);
            _size = Math.Min(viewWidth, viewHeight);
            _density = density;
            SetupViewProjection();
        }

        /// <summary>
        /// Sets the cut level using a normalised value. 1 is the top,  -1 is the bottom,  0 is no cut.
        /// </summary>
        /// <param name="normalised">Normalised.</param>
        public void SetCutLevelFromNormalisedLevel(float normalised)
        {
            // Uses the grid's vertical extent, or 1 when no grid exists yet.
            var gridSize = Grid?.Bounds.Z ?? 1;
            var absNormalised = Math.Abs(normalised); // work out abs so we can reapply later
            var valueNormalised = (absNormalised * (_logScale - 1)) + 1; // Get into 1 - Scale space
            var temp = _logScale + 1 - valueNormalised; // Reverse it
            // Worked through: normalised 1 gives 30 → temp 1 → log 0 → xnormalised 1, a cut at
            // +gridSize/2. Normalised 0 gives temp 30 → log 1 → cut 0. Normalised 0.5 gives temp
            // 15.5 → log₃₀ ≈ 0.806 → ≈0.194, so half the slider travel covers only about a fifth
            // of the range, giving finer control near zero.
            var logValue = Math.Log(temp, _logScale); // i started _logScale + 1. this brings it to 0 so log base n(1) = 0
            var xnormalised = 1 - logValue; // Reverse it
            if (normalised < 0) xnormalised = -xnormalised;

            // Apply the value to the heights -ve is below -ve grid, +ve is above the +ve grid.
            var cutLevel = xnormalised * (gridSize / 2);
            SetCutLevel((float)cutLevel);
        }

        /// <summary>
        /// Gets the normalised level from cut level which can be used by the UI to represent
        /// the cut level
        /// </summary>
        public float GetNormalisedLevelFromCutLevel(float cutLevel)
        {
            var gridSize = Grid?.Bounds.Z ?? 1;

            // Inverse of SetCutLevelFromNormalisedLevel: a cut of 0.194·gridSize/2 returns about
            // 0.5. Levels beyond half the grid are not clamped; a cut of gridSize maps to about
            // 1.033.
            var xnormalised = Math.Abs(cutLevel) / (gridSize / 2);
            var logValue = 1 - xnormalised;
            var tmp = Math.Pow(_logScale, logValue);
            var valueNormalised = _logScale + 1 - tmp;
            var normalised = (valueNormalised - 1) / (_logScale - 1);
            if (cutLevel < 0) normalised *= -1;
            return (float)normalised;
        }

        public void SetCutLevel(float height)
        {
            // restrict the height from -gridsize / 2 to the top of the grid, so the volume calcs aren't resized
            
            float newHeight   = Math.Min(Math.Max(height, -GridSize / 2), GridSize / 2);
            float delta       = newHeight - _clampedCutLevel;
            _clampedCutLevel  = newHeight;

            // The plane is moved before CutLevel changes, and volumes run last so they read the
            // new CutLevel. ClippingPlane and Model must exist, which only holds after BuildWorld.
            TranslateClippingPlane(delta);
            CutLevel = height;
            Redraw();
            CalculateVolumes();
        }

        /// <summary>
        /// Moves the plane along the model's up vector, multiplied by the plane's current scale.
        /// </summary>
        private void TranslateClippingPlane(float clipPlaneTranslationAmount) =>
            ClippingPlane.ModelData.Translate(Model.ModelData.Up * ClippingPlane.ModelData.CurrentScale *
                                              clipPlaneTranslationAmount);

        /// <summary>
        /// Only called straight after a reset in SetupViewProjection, so the ground plane ends up
        /// exactly MinHeight along the up vector.
        /// </summary>
        private void TranslateGroundPlane() =>
            GroundPlane.ModelData.Translate(Model.ModelData.Up * GroundPlane.ModelData.CurrentScale *
                                            MinHeight);

        /// <summary>
        /// CutLevel and _clampedCutLevel are both reset, so SetupViewProjection places the plane at
        /// zero.
        /// </summary>
        private void ResetCutLevel() => CutLevel = _clampedCutLevel = 0;

        void BuildCamera()
        {
            // A new camera drops any translation made by earlier pinch gestures.
            Camera = new CameraSurface();
        }

        void BuildWorld()
        {
            // The clipping plane is rebuilt at its reset position, so the stored cut levels must
            // go back to zero to match.
            ResetCutLevel();
            Grid = new GridModelData(Model, !Mode.HasFlag(RenderMode.CutFill) && !Mode.HasFlag(RenderMode.Depth));
            ClippingPlane = new PlaneModelData(Model);
            GroundPlane = new PlaneModelData(Model);
            CutMesh = new VolumeModelData(Model, true);
            FillMesh = new VolumeModelData(Model, false);
            DepthMesh = new DepthModelData(Model);
            
            // StockPileBaseMesh may be null and is filtered out, so the world has seven or eight
            // elements.
            List<IGLModelData> _mesh2 = new List<IGLModelData>() {Model, Grid, ClippingPlane, GroundPlane, CutMesh, FillMesh, DepthMesh, StockPileBaseMesh};
            _world = _mesh2.Where(x => x != null).ToArray();

            // Must be set before CalculateVolumes and before any SetCutLevel call, because
            // SetCutLevel clamps against it.
            GridSize = Grid.Bounds.Z;
            RaisePropertyChanged(() => Error);
            CalculateVolumes();
            CalculateMinAndMaxHeight();
        }

        /// <summary>
        /// Applies the action to the ModelData of every world element, in the order they were
        /// added.
        /// </summary>
        private void Do(Action<Model> action)
        {
            foreach (var worldElement in _world)
                action.Invoke(worldElement.ModelData);
        }

        void SetupViewProjection()
        {
            // Runs only once both a view size and a model exist. Both SetModelData and
            // SetViewDimensions call this, so whichever comes last does the setup.
            if (_size == 0 || Model == null)
                return;
            
            // Resetting every element clears the earlier plane offsets, so both are re-applied
            // below from the stored levels.
            Do(x => x.Reset(Grid.Center));
            Camera.SetScreenDimensions(_dimensions, Grid.Size); 
            
            TranslateClippingPlane(_clampedCutLevel);
            TranslateGroundPlane();

            Redraw();
        }

        void TouchHandler_OnPan(object sender, PanEventArgs args)
        {
            // Only fire with press and not end of drag, as this creates a sharp jump in the scene.
            if (args.TouchActionType != TouchActionType.Moved)
                return;
            
            var displacementX = args.NewPoint.X - args.PreviousPoint.X;
            var displacementY = args.NewPoint.Y - args.PreviousPoint.Y;

            // Adjust for density
            displacementX *= _density;
            displacementY *= _density;

            // multiply by pi
            var orbit = (float) (displacementX * Math.PI);
            var elevation = (float) (displacementY * Math.PI);

            // Example: a 50-unit drag at density 2 on a view whose smaller side is 1000 gives
            // 50·2·π/1000 ≈ 0.31. A drag across the whole smaller side at density 1 gives π.
            orbit /= _size;
            elevation /= _size;

            Do(x => x.Rotate(orbit, elevation, SimulateFree3DRotation));
            Redraw();
        }

        void TouchHandler_OnPinch(object sender, PinchEventArgs args)
        {
            // Pinches are ignored except for Moved events, and all handling stops when every pinch
            // flag is off.
            if (args.TouchActionType != TouchActionType.Moved || Pinch == PinchMode.None)
                return;

            var originalVector = args.PreviousPoint.ToVector2();
            var newVector      = args.NewPoint.ToVector2();
            var pivot          = args.PivotPoint.ToVector2();

            var oldVector = originalVector - pivot;
            var updVector = newVector - pivot;

            var angle = GetAngleBetweenVectors(oldVector, updVector);

            // determine scale factor
            if (Pinch.HasFlag(PinchMode.Zoom))
            {
                var oldSize     = oldVector.Length();
                var newSize     = updVector.Length();
                // Scaling by old/new makes adjustedVec as long as oldVector, so scale works out to
                // newSize/oldSize. Fingers moving from 100 to 150 away from the pivot give a scale
                // of 1.5.
                var ratio       = oldSize / newSize;
                var adjustedVec = new Vector2(ratio * updVector.X, ratio * updVector.Y);
                var scale       = updVector.Length() / adjustedVec.Length();
                Do(x => x.Scale(scale));
            }

            // determine translation amount. The X and Y components correlate to the X and Y components of the screen.
            if (Pinch.HasFlag(PinchMode.Translate))
            {
                var delta       = updVector - oldVector;
                // The movement is made relative to the view's smaller side, then scaled by the
                // model size. A drag across the whole side moves the camera by one model size.
                var translation = new Vector2(delta.X / _size, delta.Y / _size);
                translation *= Model.Size;
                Camera.MoveBy(translation);
            }

            // When free 3D rotation is simulated, twist rotation is skipped even if the Rotate
            // flag is set.
            if (!SimulateFree3DRotation)
            {
                // determine the rotation amount.
                if (Pinch.HasFlag(PinchMode.Rotate))
                {
                    Do(x => x.Rotate(-angle));
                }
            }

            Redraw();
        }

        void TouchHandler_OnTap(object sender, TapEventArgs args)
        {
            OnSurfaceTap?.Invoke(sender, args);
        }

        /// <summary>
        /// A double tap re-runs the view setup, which resets orientation, scale and plane
        /// positions.
        /// </summary>
        void TouchHandler_OnDoubleTap(object sender, TapEventArgs args) => SetupViewProjection();
        
        /// <summary>
        /// Difference of the two polar angles in radians. It is not wrapped, so it lies between −2π
        /// and 2π.
        /// </summary>
        float GetAngleBetweenVectors(Vector2 oldVector, Vector2 newVector) =>
            (float) Math.Atan2(newVector.Y, newVector.X) - (float) Math.Atan2(oldVector.Y, oldVector.X);

        void Redraw()
        {
            // Unlike Refresh, this does not ask the model to refresh itself; it only requests a
            // repaint.
            RequestRedraw?.Raise();
        }
        
        void CalculateVolumes()
        {
            // Each flag is checked on its own, so one call can start several calculations.
            if (Mode.HasFlag(RenderMode.CutFill)) CalculateCutAndFillVolume();
            if (Mode.HasFlag(RenderMode.Depth)) CalculateDepthVolume();
            if (Mode.HasFlag(RenderMode.Stockpile)) CalculateStockpileVolume();
        }

        /// <summary>
        /// Calculates the cut and fill volume.
        /// </summary>
        /// <remarks>Cancels any running calculation and recalculates on a background task.
        /// Note: Only cancel it in this function. In other modes, we don't care to cancel it/</remarks>
        void CalculateCutAndFillVolume()
        {
            _volumeCancellationSource?.Cancel();
            _volumeCancellationSource = new CancellationTokenSource();
            var token = _volumeCancellationSource.Token;
            Task.Run(async () =>
            {
                try
                {
                    // This is not optimal we copy a dataset between two threads
                    // a better way might be to move it into a read only thing the GL can poll. But however, doubt it is a problem overall.
                    
                    if (Model == null)
                        return;
                    
                    // Returns early when no model is loaded. The check after the await discards a
                    // result when a newer calculation has cancelled this one.
                    token.ThrowIfCancellationRequested();
                    var volume = await Model.CalculateVolumeAsync(CutLevel, _volumeCancellationSource.Token);
                    token.ThrowIfCancellationRequested();
                    // These setters run on the background thread, so change notifications are
                    // raised there.
                    CutVolume = volume.CutVolume;
                    FillVolume = volume.FillVolume;
                    NetVolume = volume.NettVolume;
                }
                catch (OperationCanceledException)
                {
                    Logger.Singleton.Warn(nameof(SurfaceModel), "Cancelling Cut And Fill Calculation");
                }
                catch (Exception e)
                {
                    Logger.Singleton.Error(nameof(SurfaceModel), $"Error calculating Cut and Fill -> {e.Message}");
                    Logger.Singleton.LogSilentException(e);
                }
            }, token);
        }

        void CalculateDepthVolume()
        {
            // Synchronous. For example, a cut level of −2 over a surface area of 50 gives 100.
            // With no model the result is 0.
            DepthVolume = Math.Abs(CutLevel) * (Model?.SurfaceArea ?? 0);
        }
        
        /// <summary>
        /// Note: Only cancel in this function. In other modes, we don't care to cancel it
        /// </summary>
        void CalculateStockpileVolume()
        {
            // The previous stockpile calculation is cancelled before a new one starts on a
            // background task with the current CutLevel.
            _stockpileCancellationSource?.Cancel();
            _stockpileCancellationSource = new CancellationTokenSource();
            var token = _stockpileCancellationSource.Token;
            Task.Run(async () =>
            {
                try
                {
                    if (Model == null)
                        return;

                    token.ThrowIfCancellationRequested();
                    var volume = await Model.CalculateVolumeAsync(CutLevel, token);
                    token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    Logger.Singleton.Warn(nameof(SurfaceModel), "Cancelling Stockpile Calculation");
                }
                catch (Exception e)
                {
                    Logger.Singleton.Error(nameof(SurfaceModel), $"Error calculating stockpile -> {e.Message}");
                    Logger.Singleton.LogSilentException(e);
                }
            }, token);
        }
        

        void CalculateMinAndMaxHeight()
        {
            // Both heights are 0 when no model is loaded.
            MinHeight = Model?.MinHeight ?? 0;
            MaxHeight = Model?.MaxHeight ?? 0;
        }
    }
}
