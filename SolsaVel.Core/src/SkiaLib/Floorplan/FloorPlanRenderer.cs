/*
 * Draws a floor plan onto a Skia canvas in a fixed order: behind-layer decorations, room fills,
 * plain walls, doors, windows, stairs, then in-front decorations. Per-room colours, labels and the
 * styling of doors, windows and stairs live in helper controllers and renderers, and this class
 * routes edits, selection queries and pan, rotate and zoom gestures to them. SaveToBundle collects
 * their state into a FloorplanInformation, while RestoreFromBundle only parks a bundle, which is
 * applied at the start of the next render that has a plan. The render and save paths call the
 * colour and label controllers without null checks, so Initialise must have created them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Floorplan.Decorators;
using SolsaVel.Core.SkiaLib.Renderers;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using BravaFen;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;
using SytaRia.Model.Outputs;

namespace SolsaVel.Core.SkiaLib.Floorplan
{
    public class FloorPlanRenderer : PostProcessingSkiaRenderer
    {
        public FloorPlanRenderer() { }
        public FloorPlanRenderer(SkiaTheme theme) : base(theme) { }

        /// <summary>
        /// The visibility and label controllers only exist after Initialise, so the
        /// null-conditional calls also cover a renderer that was never initialised.
        /// </summary>
        public override void Dispose()
        {
            _visibiltyController?.Dispose();
            _labelController?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Dropping the pending bundle means a restore requested before the reset is never applied;
        /// the door, window and stair renderers keep their state.
        /// </summary>
        public override void ResetState()
        {
            _pendingBundle = null;
            _labelController?.ResetState();
            _colorController?.ResetState();
        }

        protected override void Initialise()
        {
            base.Initialise();
            _visibiltyController = new SkiaVisibilityController(() => _localClipRect, () => Camera);
            _labelController = new RoomLabelController();
            // With && binding tighter than ||, the first predicate is true for any room other than
            // the selected one while something is selected, or, in add-room mode, for any room
            // other than the in-progress one; e.g. selected room 3 makes room 5 true. The second
            // is true only for the selected room when neither a wall nor a label is selected.
            _colorController = new RoomColorController(
                roomId => HasSelection && SelectedRoom?.Id != roomId || (InAddRoomMode && roomId != InProgressRoomId),
                roomId => CurrentSelection == null && CurrentLabelSelection == null && SelectedRoom?.Id == roomId,
                wall => wall != null && CurrentSelection == wall);

            // Decorations get lambdas rather than values, so each render reads the renderer's
            // current state.
            Decorations.Add(new AddRoomGuideDecoration(() => CurrentAddRoomState, () => Animator, () => AddRoomDoor, () => FirstAddRoomPoint));
            Decorations.Add(new WallDimensionsDecoration(() => Plan, () => CurrentSelection != null && CurrentLabelSelection != null, () => CurrentSelection));
            Decorations.Add(new RoomLabelsDecoration(() => _labelController, () => HasSelection, () => SelectedLabel));
            // Pause points from every path of every layer are flattened into one sequence; outside
            // replay mode the index passed is -1.
            Decorations.Add(new ReplayPointDecoration(
                () => Layers?.SelectMany(x => x.Paths?.SelectMany(y => y.m_PointsPause)),
                () => InReplayMode ? ReplayIndex : -1));

            // The clip decoration shares the visibility controller created above, so it sees the
            // same clip state.
            var clipDebugDecoration = new ClipRegionDecoration(_visibiltyController);
            Decorations.Add(clipDebugDecoration);
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            base.DoRender(canvas, angleInRadians, center, scale);
            // IsDrawingVisible is false during the plan passes only when the plan has at least one
            // room, and is set back to true once they finish.
            IsDrawingVisible = Plan?.Rooms?.Any() != true;
            if (Plan == null) return;

            // The bundle is applied before PrerenderSetup so restored colours, labels and feature
            // styles already show in this frame.
            ParsePendingBundleState();
            PrerenderSetup();
            // Order matters: each pass paints over the previous ones, so walls cover room-fill
            // edges and doors, windows and stairs sit on the walls.
            RenderPreLayersDecorations(canvas);
            RenderRooms(canvas);
            RenderWalls(canvas);
            RenderDoors(canvas);
            RenderWindows(canvas);
            RenderStairs(canvas);
            RenderPostLayersDecorations(canvas);
            IsDrawingVisible = true;
        }

        private void ParsePendingBundleState()
        {
            if (_pendingBundle == null) return;
            _colorController.RestoreFromBundle(_pendingBundle);
            _labelController.RestoreFromBundle(_pendingBundle);
            _doorRenderer.RestoreFromBundle(_pendingBundle, Plan);
            _windowRenderer.RestoreFromBundle(_pendingBundle, Plan);
            _stairsRenderer.RestoreFromBundle(_pendingBundle, Plan);
            // Clearing the bundle makes it apply once; door, window and stair restores take the
            // plan because their state is matched against it.
            _pendingBundle = null;
        }

        private void PrerenderSetup()
        {
            // Maps each room to its position in Plan.Rooms for the feature renderers; a room equal
            // to an earlier one makes Add throw.
            var dictionary = new Dictionary<Room, int>();
            for (var i = 0; i < Plan.Rooms.Count; i++)
                dictionary.Add(Plan.Rooms[i], i);
            _visibiltyController?.PrerenderSetup();
            // All three feature renderers get the same per-frame snapshot of theme, camera,
            // colours, selection and room indexes.
            _doorRenderer?.PrerenderSetup(Theme, Camera, _colorController, CurrentSelection, SelectedRoom, dictionary, HasSelection);
            _windowRenderer?.PrerenderSetup(Theme, Camera, _colorController, CurrentSelection, SelectedRoom, dictionary, HasSelection);
            _stairsRenderer?.PrerenderSetup(Theme, Camera, _colorController, CurrentSelection, SelectedRoom, dictionary, HasSelection);
        }

        protected override void DoFloorPlanUpdate(BoxF boxedBounds)
        {
            base.DoFloorPlanUpdate(boxedBounds);
            _labelController?.OnDataUpdated(Camera, boxedBounds);
        }

        private void RenderPreLayersDecorations(SKCanvas canvas)
        {
            // Decorations in each layer render in the order they were added in Initialise.
            foreach (var item in Decorations.Where(x => x.RenderAt == DetailLayer.Behind))
                item.Render(Theme, canvas, Camera);
        }

        private void RenderPostLayersDecorations(SKCanvas canvas)
        {
            foreach (var item in Decorations.Where(x => x.RenderAt == DetailLayer.InFront))
                item.Render(Theme, canvas, Camera);
        }


        public override void CycleOrientation(Wall wall)
        {
            // A wall that is not a door, window or stair opening is left unchanged.
            switch (wall)
            {
                case Door door: _doorRenderer?.CycleDoorOrientation(door); break;
                case Window window: _windowRenderer?.CycleWindowOrientation(window); break;
                case StairOpening stairs: _stairsRenderer?.CycleStairsOrientation(stairs); break;
            }
        }

        public override void SetFeatureType(Wall wall, FloorPlanFeatureType type)
        {
            // Each renderer receives the wall cast to its own type, so the other two receive null.
            _doorRenderer?.SetDoorType(wall as Door, type);
            _windowRenderer?.SetWindowType(wall as Window, type);
            _stairsRenderer?.SetStairsType(wall as StairOpening, type);
        }

        /// <summary>
        /// Colours are keyed by the selected room's index in Plan.Rooms; IndexOf gives -1 when
        /// SelectedRoom is null or not in the plan.
        /// </summary>
        public override void SetRoomColour(SKColorF colour) => _colorController?.SetRoomColour(Plan.Rooms.IndexOf(SelectedRoom), colour);
        public override void RemoveRoomColour() => _colorController?.RemoveRoomColour(Plan.Rooms.IndexOf(SelectedRoom));
        public override SKColorF? GetSelectedRoomColour() => _colorController?.GetRoomColour(Plan.Rooms.IndexOf(SelectedRoom), null);
        /// <summary>
        /// The default colour comes from the room itself, not from the colour controller.
        /// </summary>
        public override SKColorF? GetSelectedDefaultRoomColour() => SelectedRoom?.Color();

        public override void EditLabel(IRoomLabelController.LabelInformation label, string text)
        {
            // A null label means a new one is created through the label controller and becomes the
            // selection; otherwise the text is changed in place, and clearing it to empty also
            // clears the selection.
            if (label == null)
                SelectedLabel = _labelController?.AddLabel(Camera, text);
            else
            {
                label.Text = text;
                if (string.IsNullOrEmpty(label.Text))
                    SelectedLabel = null;
            }
        }

        public override void DeleteLabel(IRoomLabelController.LabelInformation label)
        {
            _labelController?.DeleteLabel(label);
            SelectedLabel = null;
        }

        /// <summary>
        /// The first non-null answer wins, checked as door, window, then stairs; a selected plain
        /// wall reports Wall_Default, and nothing selected gives null.
        /// </summary>
        public override FloorPlanFeatureType? GetSelectedType() =>
            _doorRenderer?.GetDoorType(SelectedDoor) ??
            _windowRenderer?.GetWindowType(SelectedWindow) ??
            _stairsRenderer?.GetStairsType(SelectedStairs) ??
            (SelectedWall != null ? FloorPlanFeatureType.Wall_Default : null);

        protected override void DoAddRoomStateChange()
        {
            base.DoAddRoomStateChange();
            // The add-room guide is refreshed with empty bounds whenever the add-room state
            // changes.
            Decorations?.FirstOrDefault(x => x is AddRoomGuideDecoration)?.OnDataUpdated(BoxF.Empty);
        }


        private void RenderRooms(SKCanvas canvas)
        {
            for (var roomIndex = 0; roomIndex < Plan.Rooms.Count; roomIndex++)
            {
                var room = Plan.Rooms[roomIndex];

                // While a measurement is in progress, every room is skipped outside add-room mode;
                // inside it only the in-progress room is skipped.
                if (MeasurementInProgress && (!InAddRoomMode || room.Id == InProgressRoomId))
                    continue;

                // One shared path object is refilled for every shape drawn in all passes.
                room.Outline.ToSkPath(Camera, _skPath);
                using var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    ColorF = _colorController.GetRoomColour(roomIndex, null),
                    IsAntialias = true
                };
                canvas.DrawPath(_skPath, paint);
            }
        }

        private void RenderWalls(SKCanvas canvas)
        {
            using var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Theme.SkiaColor,
                IsAntialias = true
            };
            
            foreach (var res_room in Plan.Rooms)
            {
                var appropriate = RoomInProgress(res_room);
                // Only plain walls that are not ignore lines are drawn, de-duplicated by Id within
                // each room but not across rooms.
                foreach (var res_wall in res_room.Walls
                             .Where(wall => wall.IsJustAWall() && !wall.IsIgnoreLine())
                             .DistinctBy(x => x.Id))
                {
                    // Walls flagged as contradiction or error are drawn white instead of the theme
                    // colour.
                    paint.Color = res_wall.FeatureType switch
                    {
                        FeatureType.Contradiction or FeatureType.Error => SKColor.Parse("#FFFFFF"),
                        _ => Theme.SkiaColor
                    };
                    // The paint's alpha is set from whether this wall counts as selected, and in
                    // add-room mode again from whether its room is the in-progress one.
                    paint.AlphaPaintForSelectedUI(!res_wall.IsElementSelected(HasSelection, CurrentSelection, res_room, SelectedRoom));
                    if (InAddRoomMode) paint.AlphaColorForInProgressLayer(appropriate);
                    res_wall.Outline.ToSkPath(Camera, _skPath);
                    canvas.DrawPath(_skPath, paint);
                }
            }

            // A selected plain wall is drawn once more after all others with the paint call given
            // false, so it lies on top of every wall.
            if (HasSelection && CurrentSelection?.IsJustAWall() == true)
            {
                paint.AlphaPaintForSelectedUI(false);
                CurrentSelection.Outline.ToSkPath(Camera, _skPath);
                canvas.DrawPath(_skPath, paint);
            }
        }

        private void RenderDoors(SKCanvas canvas)
        {
            foreach (var room in Plan.Rooms)
            {
                // RoomInProgress is true for every room outside add-room mode; the feature
                // renderers receive its negation.
                var appropriate = RoomInProgress(room);
                foreach (var door in room.Walls.OfType<Door>())
                    _doorRenderer?.RenderDoor(canvas, door, room, !appropriate);
            }

            // The door being placed in add-room mode has no room yet, so it is drawn with a null
            // room.
            if (InAddRoomMode && AddRoomDoor != null)
                _doorRenderer?.RenderDoor(canvas, AddRoomDoor, null, false);
        }

        private void RenderWindows(SKCanvas canvas)
        {
            foreach (var room in Plan.Rooms)
            {
                var appropriate = RoomInProgress(room);
                foreach (var window in room.Walls.OfType<Window>())
                    _windowRenderer?.RenderWindow(canvas, window, room, !appropriate);
            }
        }

        private void RenderStairs(SKCanvas canvas)
        {
            foreach (var room in Plan.Rooms)
            {
                var appropriate = RoomInProgress(room);
                foreach (var stairs in room.Walls.OfType<StairOpening>())
                    _stairsRenderer?.RenderStairs(canvas, stairs, room, !appropriate);
            }
        }

        protected override bool PointOnLabel(SKPoint point, out IRoomLabelController.LabelInformation labelClickedOn) =>
            _labelController.PointOnLabel(Camera, Theme, point.ToVector2(), out labelClickedOn);

        public override FloorplanInformation SaveToBundle()
        {
            // Without a plan there is nothing to save, so null is returned; otherwise each helper
            // writes its own part into one bundle.
            if (Plan == null) return null;
            var info = new FloorplanInformation();
            _colorController.SaveToBundle(info);
            _labelController.SaveToBundle(info);
            _doorRenderer.SaveToBundle(info, Plan);
            _windowRenderer.SaveToBundle(info, Plan);
            _stairsRenderer.SaveToBundle(info, Plan);
            return info;
        }

        public override void RestoreFromBundle(FloorplanInformation bundle)
        {
            // Only the first bundle is kept; further calls are ignored until a render with a plan
            // applies it.
            if (_pendingBundle == null)
                _pendingBundle = bundle;
        }
        
        public override bool DidHandlePan(SKPoint canvasPoint, Vector2 vector)
        {
            // Gestures are consumed only while a label is selected; returning false lets the
            // caller handle them instead.
            if (CurrentLabelSelection == null)
                return false;

            _labelController?.MoveLabel(CurrentLabelSelection, Camera, vector);
            return true;
        }

        public override bool DidHandleRotation(Vector2 pivot, float radians)
        {
            if (CurrentLabelSelection == null)
                return false;

            _labelController?.RotateLabel(CurrentLabelSelection, radians);
            return true;
        }

        public override bool DidHandleZoom(Vector2 pivot, float scale)
        {
            if (CurrentLabelSelection == null)
                return false;

            _labelController?.ZoomLabel(CurrentLabelSelection, scale);
            return true;
        }

        /// <summary>
        /// Outside add-room mode every room counts as in progress; inside it only the room whose Id
        /// matches InProgressRoomId does.
        /// </summary>
        private bool RoomInProgress(Room room)
        {
            if (!InAddRoomMode) return true;
            return room?.Id == InProgressRoomId;
        }

        private readonly IDoorRenderer _doorRenderer = new DoorRenderer();
        private readonly IWindowRenderer _windowRenderer = new WindowRenderer();
        private readonly IStairsRenderer _stairsRenderer = new StairsRenderer();
        private IRoomColorController _colorController;
        private IRoomLabelController _labelController;
        private ISkiaVisibiltyController _visibiltyController;
        private readonly SKPath _skPath = new SKPath();
        private FloorplanInformation _pendingBundle;
        /// <summary>
        /// Read on every render by the add-room guide decoration through the lambda set up in
        /// Initialise.
        /// </summary>
        public BravodexPoint FirstAddRoomPoint { get; set; }
    }
}
