/*
 * Holds the current floor plan, the selection and the add-room context, and drives a camera and a
 * set of decorations from bounds computed over them. When a new plan arrives, OnFloorPlanChanged
 * saves state through the subclass's SaveToBundle and swaps in the plan. It then computes bounds
 * with GetCurrentBounds, passes them through DoFloorPlanUpdate to the decorations and camera, and
 * restores the saved state. Taps, selection cycling, plan updates and disposal all take
 * PointsLock, so they never interleave. Subclasses supply colours, labels, orientation and bundle
 * handling, and this base turns the selection into titles and measurement strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using MvvmCross;
using MvvmCross.Base;
using SkiaSharp;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.SkiaLib.Floorplan
{
    public abstract class PostProcessingSkiaRenderer : SkiaRenderer, ISkiaCameraRenderer, ISkiaLayerRenderer, ISkiaAnimateableRenderer, ISkiaFloorPlanRenderer, ISkiaTappableRenderer
    {
        public bool InReplayMode { get; set; }
        public int ReplayIndex { get; set; }
        public abstract void ResetState();
        
        // frequently accessed members
        public SkiaCamera Camera { get; set; }
        protected ISkiaAnimator Animator { get; set; }
        protected FloorPlan Plan { get; private set; }
        protected Door AddRoomDoor { get; private set; }
        protected bool InAddRoomMode => AddRoomDoor != null;
        public NewLayerState NewLayerState { get; set; }
        protected int InProgressRoomId { get; private set; }
        protected Door SelectedDoor { get; private set; }
        protected Wall SelectedWall { get; private set; }
        protected Window SelectedWindow { get; private set; }
        protected StairOpening SelectedStairs { get; private set; }
        protected Room SelectedRoom { get; private set; }
        protected IRoomLabelController.LabelInformation SelectedLabel { get; set; }
        /// <summary>
        /// Precedence is door, then window, then stairs, then plain wall. The typed fields are
        /// always filled by `as` casts from the same object stored in SelectedWall, so they
        /// normally all point at one wall.
        /// </summary>
        public Wall CurrentSelection => SelectedDoor ?? (Wall) SelectedWindow ?? SelectedStairs ?? SelectedWall;
        public Room CurrentRoomSelection => SelectedRoom;
        public IRoomLabelController.LabelInformation CurrentLabelSelection => SelectedLabel;
        /// <summary>
        /// True when any wall-like item, a room or a label is selected.
        /// </summary>
        public override bool HasSelection => (CurrentSelection != null || CurrentRoomSelection != null) || CurrentLabelSelection != null;
        private AddRoomState _currentAddRoomState;
        /// <summary>
        /// Set only by SetOrientation and passed to every Camera.Reset, so later plan updates keep
        /// the chosen orientation.
        /// </summary>
        private ViewInformation _savedViewInformation;

        public abstract void CycleOrientation(Wall wall);
        public abstract void SetFeatureType(Wall wall, FloorPlanFeatureType type);
        
        // rooms
        public abstract void SetRoomColour(SKColorF colour);
        public abstract void RemoveRoomColour();
        
        public abstract SKColorF? GetSelectedRoomColour();
        public abstract SKColorF? GetSelectedDefaultRoomColour();
        
        // room labels
        public abstract void EditLabel(IRoomLabelController.LabelInformation label, string text);
        public abstract void DeleteLabel(IRoomLabelController.LabelInformation label);

        public abstract FloorplanInformation SaveToBundle();
        public abstract void RestoreFromBundle(FloorplanInformation bundle);
        /// <summary>
        /// The setter calls DoAddRoomStateChange on every assignment, even when the value does not
        /// change.
        /// </summary>
        public AddRoomState CurrentAddRoomState
        {
            get => _currentAddRoomState;
            set 
            {
                _currentAddRoomState = value;
                DoAddRoomStateChange();
            }
        }

        /// <summary>
        /// Raised both by animator ticks and by the camera's callback, so one handler hears every
        /// kind of animation step.
        /// </summary>
        public EventHandler OnAnimationTick { get; set; }

        /// <summary>
        /// Both constructors call the virtual Initialise. An override therefore runs before the
        /// derived constructor body has run.
        /// </summary>
        protected PostProcessingSkiaRenderer()
        {
            Initialise();
        }

        protected PostProcessingSkiaRenderer(SkiaTheme theme) : base(theme)
        {
            Initialise();
        }

        protected virtual void Initialise()
        {
            Animator = Mvx.IoCProvider.Resolve<ISkiaAnimator>();
            Animator.OnAnimationTick += (_, _) =>
            {
                OnAnimationTick?.Invoke(this, EventArgs.Empty);
            };
            Camera = new SkiaCamera(() =>
            {
                OnAnimationTick?.Invoke(this, EventArgs.Empty);
            });
            // Decorations is initialised inline, so it already exists when these are added.
            Decorations.Add(new ScaleGridDecoration());
            Decorations.Add(new ScaleMarkerDecoration());
        }
        
        public override void OnImageInfoSet()
        {
            // The camera gets the new canvas size before the base class reacts to it.
            Camera?.SetCanvasSize(ImageInfo);
            base.OnImageInfoSet();
        }

        
        public virtual FloorPlanFeatureType? GetSelectedType() => null;

        /// <summary>
        /// Leaves AddRoomDoor and the add-room state untouched; only the six selection fields are
        /// cleared.
        /// </summary>
        public virtual void ClearSelection()
        {
            SelectedDoor = null;
            SelectedWindow = null;
            SelectedStairs = null;
            SelectedWall = null;
            SelectedRoom = null;
            SelectedLabel = null;
        }
        
        public void OnFloorPlanChanged(FloorPlanEventArgs e)
        {
            // The check is repeated inside the lock because Dispose may run while this call waits
            // for it.
            if (_isDisposed || e == null)
                return;
            
            lock (PointsLock)
            {
                if (_isDisposed)
                    return;
                
                // State is captured before Plan is replaced, so it can be reapplied on top of the
                // new plan.
                var bundle = SaveToBundle();
                Plan = e.FloorPlan;

                // The add-room door is looked up only while none is held. Once found, it is kept
                // across later updates, since nothing here clears it.
                if (AddRoomDoor == null)
                {
                    AddRoomDoor = Plan?.NearestDoorToAnchor(e.AddRoomAnchor);
                }

                if (e.AddRoomAnchor != null)
                {
                    // The room after the in-progress layer is used. For example, InProgressLayer 0
                    // gives idx 1 and Rooms[1].Id when there are at least two rooms. Index 0, an
                    // out-of-range index or a null plan gives Int32.MaxValue instead.
                    int idx = e.InProgressLayer + 1;
                    InProgressRoomId = (idx > 0 && idx < Plan?.Rooms?.Count) ? Plan.Rooms[idx].Id : Int32.MaxValue;
                }
                
                // Bounds are computed only after Plan, AddRoomDoor and InProgressRoomId have been
                // updated, because GetCurrentBounds reads all three.
                BoxF boxedBounds = GetCurrentBounds().ToBoxF();
                DoFloorPlanUpdate(boxedBounds);
                
                RestoreFromBundle(bundle);
            }
        }

        protected virtual void DoAddRoomStateChange()
        {
            
        }

        /// <summary>
        /// There are three cases. With add-room mode done, it frames the in-progress room, and if
        /// that room has at most two walls it adds the mirrored outline of the room owning the
        /// door. In add-room mode but not done, it frames the door. Otherwise it frames the whole
        /// plan, or returns an empty rectangle when there is no plan.
        /// </summary>
        protected RectangleF GetCurrentBounds()
        {
            if (InAddRoomMode && AddRoomDoor != null)
            {
                if (CurrentAddRoomState == AddRoomState.Done)
                {
                    var inProgressRoom = Plan?.Rooms?.FirstOrDefault(room => room.Id == InProgressRoomId);
                    var roomBounds = inProgressRoom?.Bounds(2) ?? RectangleF.Empty;
                    if ((inProgressRoom?.Walls?.Count ?? 0) > 2)
                        return roomBounds;

                    // The room whose walls include one approximately the same as the door is
                    // reflected across the door. With no match, an empty outline is mirrored.
                    var mirroredRoom = Plan?.Rooms?.FirstOrDefault(r => r.Walls?.Any(wall => wall.ApproximatelySame(AddRoomDoor)) ?? false);
                    var mirroredOutline = mirroredRoom?.Outline ?? new List<Vector2>();
                    var mirrored = mirroredOutline.Mirror(AddRoomDoor);

                    var mirroredBounds = mirrored.Bounds(2);
                    
                    // An empty in-progress bounds would otherwise pull the union toward the
                    // origin, so it is dropped.
                    return !roomBounds.IsEmpty ? RectangleF.Union(mirroredBounds, roomBounds) : mirroredBounds;
                }
                return AddRoomDoor.Bounds(1.5f);
            }

            return Plan?.Bounds(3) ?? RectangleF.Empty;
        }
        
        protected virtual void DoFloorPlanUpdate(BoxF boxedBounds)
        {
            // lock is re-entrant, so this works when called from OnFloorPlanChanged, which already
            // holds PointsLock. Decorations are updated before the camera is reset.
            lock (PointsLock)
            {
                Decorations?.ForEach(x => x.OnDataUpdated(boxedBounds));
                Camera.Reset(boxedBounds, _savedViewInformation);
            }
        }
        
        /// <summary>
        /// Steps through Plan.Walls with wraparound and leaves the room and label selection as they
        /// were. With 5 walls, forward from index 4 gives 5, which wraps to 0; backward from 0
        /// gives -1, which wraps to 4.
        /// </summary>
        public void IncrementSelection(bool forward)
        {
            if (CurrentSelection == null)
                return;

            lock (PointsLock)
            {
                var index = Plan?.Walls?.IndexOf(CurrentSelection);
                // A null index compares false with `< 0`, so it needs its own check. This covers a
                // missing plan, and a selection not in Plan.Walls returns with nothing changed.
                if (index < 0 || index == null)
                    return;
                
                SelectedDoor = null;
                SelectedWindow = null;
                SelectedStairs = null;
                
                SelectedWall = null;
                
                var newIndex = index.Value + (forward ? 1 : -1);
                if (newIndex < 0)
                    newIndex = Plan.Walls.Count - 1;
                
                if (newIndex >= Plan.Walls.Count)
                    newIndex = 0;
                
                var wall = Plan.Walls[newIndex];
                SelectedDoor = wall as Door;
                SelectedWindow = wall as Window;
                SelectedStairs = wall as StairOpening;
                SelectedWall = wall;
            }
        }

        public override string GetSelectedTitle()
        {
            // The checks run in the same precedence order as CurrentSelection.
            if (SelectedDoor != null)
                return Localisation.Measurement_Selected_Door_Title;
            
            if (SelectedWindow != null)
                return Localisation.Measurement_Selected_Window_Title;
            
            if (SelectedStairs != null)
                return Localisation.Measurement_Selected_Stairs_Title;
            
            if (SelectedWall != null)
                return Localisation.Measurement_Selected_Wall_Title;
            
            return base.GetSelectedTitle();
        }

        public override string[] GetSelectedData()
        {
            if (CurrentSelection != null)
            {
                var length = CurrentSelection.CalculateEdgeLength(false);
                // Heights are fixed per type and not measured: 2.4 for walls, 1.98 for doors, 1.2
                // for windows and 2.6 for stairs.
                var height = 2.4f;
                
                if (CurrentSelection is Door)
                    height = 1.98f;
                
                if (CurrentSelection is Window)
                    height = 1.2f;
                
                if (CurrentSelection is StairOpening)
                    height = 2.6f;
                
                // only plain walls show their thickness
                if (CurrentSelection.IsJustAWall())
                    return new[]
                    {
                        string.Format(Localisation.Measurement_Selected_Wall_Length_Format, SkiaLibUtils.GetLengthText(length)),
                        string.Format(Localisation.Measurement_Selected_Wall_Height_Format, SkiaLibUtils.GetLengthText(height)),
                        string.Format(Localisation.Measurement_Selected_Wall_Thickness_Format, SkiaLibUtils.GetLengthText(CurrentSelection.Thickness))
                    };
                else
                    return new[]
                    {
                        string.Format(Localisation.Measurement_Selected_Wall_Length_Format, SkiaLibUtils.GetLengthText(length)),
                        string.Format(Localisation.Measurement_Selected_Wall_Height_Format, SkiaLibUtils.GetLengthText(height))
                    };
            }

            return base.GetSelectedData();
        }

        public override void OnDrawingTapped(SKPoint canvasPoint)
        {
            lock (PointsLock)
            {
                // Clearing first means a tap that hits nothing ends with no selection.
                ClearSelection();
                
                if (!(Plan?.Walls?.Any() ?? false))
                    return;
                
                // A label hit wins outright and skips the room and wall tests.
                if (PointOnLabel(canvasPoint, out IRoomLabelController.LabelInformation label))
                {
                    SelectedLabel = label;
                    return;
                }
                
                // rooms come first since they're stored as visually on the bottom layer
                if (Plan?.Rooms != null)
                {
                    // Each room outline is projected to canvas space and tested by its
                    // axis-aligned bounding box, not its exact shape. When boxes overlap, the
                    // earliest room in the list wins.
                    foreach (var room in Plan.Rooms)
                    {
                        var outline = room.Outline;
                        var point2d = new List<Vector2>();
                        foreach (var p in outline)
                            point2d.Add(p.ToProjVector2(Camera));
                        var bounds = point2d.Bounds();
                        if (bounds.Contains(canvasPoint.X, canvasPoint.Y))
                        {
                            SelectedRoom = room;
                            break;
                        }
                    }
                }

                // A wall must lie within four selected-node radii, in canvas units, to be picked.
                var closestDistance = Theme.NodeSelectedRadius * 4;
                
                if (Plan?.Rooms != null)
                {
                    foreach (var room in Plan.Rooms)
                    {
                        foreach (var Wall in room?.Walls ?? new List<Wall>())
                        {
                            if (Wall?.StartXy == null)
                                continue;
                            
                            var p0 = Wall.StartXy.Value.ToProjVector2(Camera);
                            var p1 = Wall.EndXy.ToProjVector2(Camera);
                            var dist = canvasPoint.ToVector2().DistanceToLine(p0, p1);
                    
                            // The strict comparison keeps the first wall found on ties. A wall hit
                            // also replaces SelectedRoom with the room that owns that wall.
                            if (dist < closestDistance)
                            {
                                closestDistance = dist;
                                SelectedDoor = Wall as Door;
                                SelectedWindow = Wall as Window;
                                SelectedStairs = Wall as StairOpening;
                                SelectedWall = Wall;

                                SelectedRoom = room;
                            }
                        }
                    }
                }
            }
        }

        protected abstract bool PointOnLabel(SKPoint point, out IRoomLabelController.LabelInformation labelClickedOn);
        
        #region Camera Methods and Properties
        
        /// <summary>
        /// Only records scale and angle; CurrentSkiaScale and CurrentSkiaAngle expose them.
        /// </summary>
        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            CurrentSkiaScale = scale;
            CurrentSkiaAngle = angleInRadians;
        }

        public override void Dispose()
        {
            if (_isDisposed)
                return;
            
            // The animator is cancelled before disposal, and all teardown runs under the lock so
            // it cannot overlap a plan update or a tap.
            lock (PointsLock)
            {
                Animator?.Cancel();
                Animator?.Dispose();
                Animator = null;
                
                Plan?.DisposeIfDisposable();
                Plan = null;
                
                Camera?.Dispose();
                
                Decorations?.ForEach(x => x.Dispose());
                Decorations?.Clear();
                
                SelectedDoor = null;
            }
            
            base.Dispose();
        }

        /// <summary>
        /// Every invalidation recomputes bounds, notifies decorations and resets the camera to the
        /// saved view.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();

            BoxF boxedBounds = GetCurrentBounds().ToBoxF();
            
            DoFloorPlanUpdate(boxedBounds);
        }

        /// <summary>
        /// The view is stored first so that Reset and all later plan updates use it.
        /// </summary>
        public void SetOrientation(ViewInformation viewInformation)
        {
            _savedViewInformation = viewInformation;
            Reset();
        }

        /// <summary>
        /// These dictionary overloads carry only camera state. They are separate from the abstract
        /// FloorplanInformation overloads used by OnFloorPlanChanged.
        /// </summary>
        public void SaveToBundle(IDictionary<string, object> bundle)
        {
            Camera?.SaveToBundle(bundle);
        }

        public void RestoreFromBundle(IDictionary<string, object> bundle)
        {
            Camera?.RestoreFromBundle(bundle);
        }

        /// <summary>
        /// Unlike DoFloorPlanUpdate, this resets only the camera and does not notify the
        /// decorations.
        /// </summary>
        public void Reset()
        {
            Camera?.Reset(GetCurrentBounds().ToBoxF(), _savedViewInformation);
        }
        
        /// <summary>
        /// All three gesture hooks return false by default; subclasses override them to claim a
        /// gesture.
        /// </summary>
        public virtual bool DidHandlePan(SKPoint canvasPoint, Vector2 vector) => false;
        public virtual bool DidHandleRotation(Vector2 pivot, float radians) => false;
        public virtual bool DidHandleZoom(Vector2 pivot, float scale) => false;
        
        #endregion

        protected List<IRendererDecoration> Decorations { get; set; } = new List<IRendererDecoration>();
        /// <summary>
        /// These stay at scale 1 and angle 0 until the first DoRender.
        /// </summary>
        protected float CurrentSkiaScale { get; private set; } = 1f;
        protected float CurrentSkiaAngle { get; private set; } = 0f;
    }
}
