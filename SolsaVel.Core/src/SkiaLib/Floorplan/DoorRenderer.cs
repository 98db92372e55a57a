/*
 * Draws door symbols on a floor plan canvas and keeps per-door state: a chosen orientation and an
 * explicit door type, both keyed by wall Id. RestoreFromBundle rebuilds that state from a
 * FloorplanInformation, and SaveToBundle writes it back keyed by each door's StartXy. Before each
 * frame PrerenderSetup must run so that the base renderer and the inner WindowRenderer share
 * theme, camera and selection. RenderDoor then resolves the door's type, either stored or derived
 * from its length, and dispatches to one drawing routine. Swing leaves go through RenderSwingDoor,
 * and fixed glass panes are handed to the WindowRenderer.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public class DoorRenderer : FloorDetailRenderer, IDoorRenderer
{
    /// <summary>
    /// Reused by RenderBifoldDoor and reset before each use, so no path data carries over between
    /// doors or frames.
    /// </summary>
    private readonly SKPath _skPath = new();
    /// <summary>
    /// Per-door orientation keyed by wall Id; a door with no entry is drawn and cycled as StartOut.
    /// </summary>
    private readonly Dictionary<int, DoorOrientation> _doorOrientations = new();
    /// <summary>
    /// Explicit door types keyed by wall Id; these take precedence over the length-based type in
    /// GetDoorType.
    /// </summary>
    private readonly Dictionary<int, FloorPlanFeatureType> _doorTypes = new();
    /// <summary>
    /// Draws the glass panes of two-third and French doors; it receives the same PrerenderSetup
    /// call as this renderer.
    /// </summary>
    private readonly WindowRenderer _windowRenderer = new();

    public override void RestoreFromBundle(FloorplanInformation? data, FloorPlan? plan)
    {
        // Both maps are cleared first, so doors from a previously loaded plan cannot keep stale
        // entries.
        _doorOrientations.Clear();
        _doorTypes.Clear();

        // Gathers the Door walls of every room; a null plan, room list, room or wall list
        // contributes no doors.
        foreach (var wall in plan?.Rooms?.SelectMany(room => room?.Walls?.OfType<Door>() ?? Enumerable.Empty<Door>()) ?? [])
        {
            // A null result, whether from missing data or no stored value, leaves the door out of
            // the map, and it falls back to defaults.
            var orientation = data?.GetDoorOrientation(wall);

            if (orientation != null)
            {
                _doorOrientations.Update(wall.Id, orientation.Value);
            }

            var type = data?.GetWallType(wall);

            if (type != null)
            {
                _doorTypes.Update(wall.Id, type.Value);
            }
        }
    }

    public override void SaveToBundle(FloorplanInformation? data, FloorPlan? plan)
    {
        // Only doors with stored state are written, and the lists are appended to, not cleared.
        // Entries are keyed by start point rather than Id, and a null StartXy is written as the
        // default vector.
        foreach (var wall in plan?.Rooms?.SelectMany(room => room?.Walls?.OfType<Door>() ?? Enumerable.Empty<Door>()) ?? [])
        {
            if (_doorOrientations.TryGetValue(wall.Id, out var orientation))
            {
                data?.DoorOrientations?.Add((wall.StartXy ?? default, orientation));
            }

            if (_doorTypes.TryGetValue(wall.Id, out var type))
            {
                data?.WallTypes?.Add((wall.StartXy ?? default, type));
            }
        }
    }

    public override void PrerenderSetup(SkiaTheme theme, SkiaCamera camera, IRoomColorController roomColorController, Wall? selectedElement, Room? selectedRoom, Dictionary<Room, int> roomToIndexDict, bool hasSelection)
    {
        base.PrerenderSetup(theme, camera, roomColorController, selectedElement, selectedRoom, roomToIndexDict, hasSelection);
        // The window renderer needs the same frame state because RenderWindowPanel draws through
        // it.
        _windowRenderer.PrerenderSetup(theme, camera, roomColorController, selectedElement, selectedRoom, roomToIndexDict, hasSelection);
    }

    /// <summary>
    /// Order of lookup: a null door gives null, then a stored type wins, then a door without
    /// StartXy gives null, and otherwise the type comes from the door's length.
    /// </summary>
    public FloorPlanFeatureType? GetDoorType(Door? door)
    {
        if (door == null)
        {
            return null;
        }

        if (_doorTypes.TryGetValue(door.Id, out var type))
        {
            return type;
        }

        if (door.StartXy == null)
        {
            return null;
        }

        return GetDoorTypeFromLength(door);
    }

    public static FloorPlanFeatureType GetDoorTypeFromLength(Door door)
    {
        var length = door.Length();

        // Thresholds are checked in order. For example, length 1.0 gives Door_Single, 1.3 gives
        // Door_TwoThird, 2.0 gives Door_Double, and 3.0 gives Door_Open.
        return length switch
        {
            <= 1.1f => FloorPlanFeatureType.Door_Single,
            <= 1.6f => FloorPlanFeatureType.Door_TwoThird,
            <= 2.5f => FloorPlanFeatureType.Door_Double,
            _ => FloorPlanFeatureType.Door_Open
        };
    }

    public void CycleDoorOrientation(Door? door)
    {
        if (door == null)
        {
            return;
        }

        // A door with no stored orientation starts from StartOut, so the first cycle moves one
        // step past it.
        var newOrientation = (int)_doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        newOrientation++;

        var type = GetDoorType(door);

        // Symmetrical types take a second step, so they advance two values at a time and visit
        // only every other orientation.
        if (type?.IsSymetrical() ?? false)
        {
            newOrientation++;
        }

        // Wraps into the four orientation values. For example, int 3 plus 1 gives 0, and 3 plus 2
        // on a symmetrical type gives 1.
        newOrientation %= 4;
        _doorOrientations.Update(door.Id, (DoorOrientation)newOrientation);
    }

    public void SetDoorType(Door? door, FloorPlanFeatureType type)
    {
        // Non-door feature types are ignored, so the type map only ever holds door types.
        if (door == null || !type.IsDoor())
        {
            return;
        }

        _doorTypes.Update(door.Id, type);
    }

    public void RenderDoor(SKCanvas canvas, Door? door, Room? room, bool dim)
    {
        if (door == null)
        {
            return;
        }

        // The negated selection test is passed to the paint alpha helpers.
        var selected = !door.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);

        // Mitres are drawn before the door symbol, so the symbol is painted over them.
        RenderMitres(canvas, door, dim, selected);

        switch (GetDoorType(door))
        {
            // None breaks out of the switch, as do a null type and any type not listed, and all of
            // them are drawn as a single door below.
            case FloorPlanFeatureType.None:
                break;
            case FloorPlanFeatureType.Door_Single:
                RenderSingleDoor(canvas, door, room, dim);
                return;
            case FloorPlanFeatureType.Door_Double:
                RenderDoubleDoor(canvas, door, room, dim);
                return;
            case FloorPlanFeatureType.Door_TwoThird:
                RenderTwoThirdDoor(canvas, door, room, dim);
                return;
            case FloorPlanFeatureType.Door_French:
                RenderFrenchDoor(canvas, door, room, dim);
                return;
            case FloorPlanFeatureType.Door_Patio:
                RenderPatioDoor(canvas, door, room, dim);
                return;
            case FloorPlanFeatureType.Door_Bifold:
                RenderBifoldDoor(canvas, door, room, dim);
                return;
            case FloorPlanFeatureType.Door_Open:
                RenderOpenDoor(canvas, door, room, dim);
                return;
        }

        RenderSingleDoor(canvas, door, room, dim);
    }

    private void RenderOpenDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var width = door.ProjectedThickness(Camera);

        // The selected door is drawn as a dashed theme-colored line instead of the translucent
        // line.
        if (SelectedElement != null && SelectedElement == door)
        {
            using var selectedPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Theme.SkiaColor,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true,
            };

            // Dash lengths and stroke width both scale with the projected thickness. Thickness 16
            // gives weight 2, which doubles each theme dash value.
            var weight = width / 8;

            selectedPaint.PathEffect?.Dispose();
            selectedPaint.PathEffect = null;
            selectedPaint.PathEffect = SKPathEffect.CreateDash([Theme.DashedLinePathEffect[0] * weight, Theme.DashedLinePathEffect[1] * weight], 0);
            selectedPaint.StrokeWidth = weight;

            var start = GetStart(door, false);
            var end = GetEnd(door, false);
            canvas.DrawLine(start.X, start.Y, end.X, end.Y, selectedPaint);
        }
        else
        {
            using var linePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Theme.TextColor.WithAlpha(128),
                StrokeCap = SKStrokeCap.Butt,
                IsAntialias = true,
            };

            var selected = !door.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);

            linePaint.StrokeWidth = width / 8f;
            linePaint.AlphaPaintForSelectedUI(selected, 32, 128);

            if (dim)
            {
                linePaint.AlphaColorForInProgressLayer();
            }

            var start = GetStart(door, false);
            var end = GetEnd(door, false);
            canvas.DrawLine(start.X, start.Y, end.X, end.Y, linePaint);
        }
    }

    private void RenderSingleDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);

        // The four orientations map to two flags: StartOut sets neither, StartIn sets both, EndOut
        // sets only clockwise, and EndIn sets only flipped.
        var clockwise = orientation is DoorOrientation.StartIn or DoorOrientation.EndOut;
        var flipped = orientation is DoorOrientation.StartIn or DoorOrientation.EndIn;

        // The clockwise flag goes to GetStart and GetEnd, which supply the endpoints the swing is
        // measured from.
        var start = GetStart(door, clockwise);
        var end = GetEnd(door, clockwise);
        // A 30 degree opening in radians, about 0.5236; flipping negates it so the leaf swings to
        // the other side.
        var angle = 30 * Math.PI / 180;

        if (flipped)
        {
            angle = -angle;
        }

        RenderSwingDoor(canvas, start, end, angle, door, room, dim);
    }

    private void RenderDoubleDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);

        var clockwise = orientation is DoorOrientation.StartIn or DoorOrientation.EndOut;
        var flipped = orientation is DoorOrientation.StartIn or DoorOrientation.EndIn;

        var start = GetStart(door, clockwise);
        var end = GetEnd(door, clockwise);
        // Both leaves meet at the midpoint. With start (0,0) and end (2,0), mid is (1,0).
        var mid = start + ((end - start) / 2);

        var angle = 30 * Math.PI / 180;

        if (flipped)
        {
            angle = -angle;
        }

        RenderSwingDoor(canvas, start, mid, angle, door, room, dim);
        // The second leaf is hinged at the far end with the opposite sweep, so it mirrors the
        // first.
        RenderSwingDoor(canvas, end, mid, -angle, door, room, dim);
    }

    private void RenderTwoThirdDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);

        var clockwise = orientation is DoorOrientation.StartIn or DoorOrientation.EndOut;
        var flipped = orientation is DoorOrientation.StartIn or DoorOrientation.EndIn;

        var start = GetStart(door, clockwise);
        var end = GetEnd(door, clockwise);
        // The swing leaf covers the first two thirds: start (0,0) and end (3,0) give mid (2,0),
        // and the last third is a fixed pane.
        var mid = start + (((end - start) / 3) * 2);
        var angle = 30 * Math.PI / 180;

        if (flipped)
        {
            angle = -angle;
        }

        RenderSwingDoor(canvas, start, mid, angle, door, room, dim);
        RenderWindowPanel(canvas, orientation, mid, end, door, room, dim);
    }

    private void RenderFrenchDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);

        var clockwise = orientation is DoorOrientation.StartIn or DoorOrientation.EndOut;
        var flipped = orientation is DoorOrientation.StartIn or DoorOrientation.EndIn;

        var start = GetStart(door, clockwise);
        var end = GetEnd(door, clockwise);
        var mid = start + ((end - start) / 2);
        var angle = 30 * Math.PI / 180;

        if (flipped)
        {
            angle = -angle;
        }

        // At length 2.4 or more two leaves meet in the middle; shorter doors get one leaf across
        // the middle three fifths.
        var wide = door.Length() >= 2.4f;
        // For a door from (0,0) to (3,0), fifth is (0.6,0), so wide leaves run 0.6 to 1.5 and 2.4
        // to 1.5, and the panes cover 0 to 0.6 and 2.4 to 3.
        var fifth = (end - start) / 5f;

        if (wide)
        {
            RenderSwingDoor(canvas, start + fifth, mid, angle, door, room, dim);
            RenderSwingDoor(canvas, end - fifth, mid, -angle, door, room, dim);
        }
        else
        {
            RenderSwingDoor(canvas, start + fifth, end - fifth, angle, door, room, dim);
        }

        // Both outer fifths are drawn as fixed panes whatever the width.
        RenderWindowPanel(canvas, orientation, start, start + fifth, door, room, dim);
        RenderWindowPanel(canvas, orientation, end - fifth, end, door, room, dim);
    }

    private void RenderPatioDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var width = door.ProjectedThickness(Camera);

        using var linePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor,
            StrokeCap = SKStrokeCap.Butt,
            IsAntialias = true,
        };

        var selected = !door.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);

        linePaint.StrokeWidth = width / 4;
        linePaint.AlphaPaintForSelectedUI(selected);

        if (dim)
        {
            linePaint.AlphaColorForInProgressLayer();
        }

        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);

        var clockwise = orientation is DoorOrientation.StartIn or DoorOrientation.EndOut;
        var flipped = orientation is DoorOrientation.StartIn or DoorOrientation.EndIn;

        var start = GetStart(door, clockwise);
        var end = GetEnd(door, clockwise);
        var quarter = (end - start) / 4;
        var vector = start - end;
        // The unit normal sets the direction of the end caps and of the offset that separates the
        // sliding panels from the fixed ones.
        var normal = Vector2.Normalize(vector.Perpendicular());

        // Each end gets a cap that spans the projected thickness, centred on the endpoint.
        var normalStart = start - normal * (width / 2f);
        var normalEnd = start + normal * (width / 2f);

        canvas.DrawLine(normalStart.X, normalStart.Y, normalEnd.X, normalEnd.Y, linePaint);

        normalStart = end - normal * (width / 2f);
        normalEnd = end + normal * (width / 2f);

        canvas.DrawLine(normalStart.X, normalStart.Y, normalEnd.X, normalEnd.Y, linePaint);

        void DrawLine(Vector2 from, Vector2 to)
        {
            canvas.DrawLine(from.X, from.Y, to.X, to.Y, linePaint);
        }

        // Fixed panels take the outer quarter at each end. For start (0,0) and end (8,0) they
        // cover 0 to 2 and 6 to 8.
        DrawLine(start, start + quarter);
        DrawLine(end, end - quarter);

        // The sliding panels sit 1.5 stroke widths off the wall line, and flipping moves them to
        // the opposite side.
        var lip = linePaint.StrokeWidth * 1.5f * normal;

        if (flipped)
        {
            lip = -lip;
        }

        // Each sliding panel is shifted an eighth inward. With the numbers above they cover 1 to 3
        // and 7 to 5, overlapping the fixed panels.
        var small = (end - start) / 8;

        DrawLine(start + lip + small, start + quarter + lip + small);
        DrawLine(end + lip - small, end + lip - quarter - small);
    }

    private void RenderBifoldDoor(SKCanvas canvas, Door door, Room? room, bool dim)
    {
        if (door.StartXy == null)
        {
            return;
        }

        var width = door.ProjectedThickness(Camera);

        using var linePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor,
            StrokeCap = SKStrokeCap.Butt,
            IsAntialias = true,
        };

        var selected = !door.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);

        linePaint.StrokeWidth = width / 4;
        linePaint.AlphaPaintForSelectedUI(selected);

        if (dim)
        {
            linePaint.AlphaColorForInProgressLayer();
        }

        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);

        var clockwise = orientation is DoorOrientation.StartIn or DoorOrientation.EndOut;
        var flipped = orientation is DoorOrientation.StartIn or DoorOrientation.EndIn;

        var start = GetStart(door, clockwise);
        var end = GetEnd(door, clockwise);
        var direction = end - start;
        // Each of the three zigzag segments is one third of the start-to-end length.
        var split = direction.Length() / 3f;

        var normal = Vector2.Normalize(direction.Perpendicular());

        // Only the start end gets a cap across the projected thickness.
        var normalStart = start - normal * (width / 2f);
        var normalEnd = start + normal * (width / 2f);
        canvas.DrawLine(normalStart.X, normalStart.Y, normalEnd.X, normalEnd.Y, linePaint);

        var angle = 45 * Math.PI / 180;
        var negativeAngle = -angle;

        // Flipping negates both angles, so the zigzag mirrors to the other side of the wall line.
        if (flipped)
        {
            angle = -angle;
        }

        if (flipped)
        {
            negativeAngle = -negativeAngle;
        }

        var up = Vector2.Normalize(direction.Rotate(angle));
        var down = Vector2.Normalize(direction.Rotate(negativeAngle));
        var position = start;

        // Reset clears the shared path so the previous door's segments are not drawn again.
        _skPath.Reset();
        _skPath.MoveTo(position.X, position.Y);
        // The path alternates up, down, up, giving three folded panels that start at the start
        // point.
        position += up * split;
        _skPath.LineTo(position.X, position.Y);
        position += down * split;
        _skPath.LineTo(position.X, position.Y);
        position += up * split;
        _skPath.LineTo(position.X, position.Y);

        canvas.DrawPath(_skPath, linePaint);
    }

    /// <summary>
    /// sweep is in radians and may be negative. The leaf is hinged at startPoint, and its closed
    /// length is the distance to endPoint.
    /// </summary>
    private void RenderSwingDoor(SKCanvas canvas, Vector2 startPoint, Vector2 endPoint, double sweep, Door door, Room? room, bool dim)
    {
        var width = door.ProjectedThickness(Camera);

        using var selectedPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor,
            StrokeCap = SKStrokeCap.Butt,
            IsAntialias = true,
        };

        using var ghostPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor.WithAlpha(64),
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };

        using var linePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor.WithAlpha(128),
            StrokeCap = SKStrokeCap.Butt,
            IsAntialias = true,
        };

        var selected = !door.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);

        // The leaf and hinge use a quarter of the thickness, the arc an eighth, and the
        // closed-position line half the theme line width.
        selectedPaint.StrokeWidth = width / 4;
        ghostPaint.StrokeWidth = width / 8;
        linePaint.StrokeWidth = Theme.LinePaint.StrokeWidth / 2f;

        selectedPaint.AlphaPaintForSelectedUI(selected);
        // Each paint gets its own alpha pair, so the arc and the closed line stay fainter than the
        // leaf.
        ghostPaint.AlphaPaintForSelectedUI(selected, 16, 64);
        linePaint.AlphaPaintForSelectedUI(selected, 32, 128);

        if (dim)
        {
            selectedPaint.AlphaColorForInProgressLayer();
            ghostPaint.AlphaColorForInProgressLayer();
            linePaint.AlphaColorForInProgressLayer();
        }

        var direction = endPoint - startPoint;
        var end = Vector2.Normalize(direction.Rotate(sweep));
        var normal = Vector2.Normalize(direction.Perpendicular());

        // The rotated unit direction is scaled back to the original length, so the open leaf is
        // exactly as long as the opening.
        var endPos = startPoint + end * direction.Length();
        canvas.DrawLine(startPoint.X, startPoint.Y, endPos.X, endPos.Y, selectedPaint);

        var normalStart = startPoint - normal * (width / 2f);
        var normalEnd = startPoint + normal * (width / 2f);
        canvas.DrawLine(normalStart.X, normalStart.Y, normalEnd.X, normalEnd.Y, selectedPaint);

        var center = startPoint;
        // The arc is centred on the hinge with the leaf length as its radius, so its bounding rect
        // is a square of side 2 * radius.
        var radius = direction.Length();

        var rect = new SKRect
        (
            center.X - radius,
            center.Y - radius,
            center.X + radius,
            center.Y + radius
        );

        // The result is treated as radians and converted to degrees, because DrawArc takes both
        // its start and sweep angles in degrees. A sweep of 0.5236 becomes 30.
        var start = startPoint.AngleBetween(endPoint) * (180f / MathF.PI);

        canvas.DrawArc(rect, start, (float)(sweep * (180f / MathF.PI)), false, ghostPaint);
        // The closed-position line is drawn last, from hinge to endPoint.
        canvas.DrawLine(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, linePaint);
    }

    private void RenderWindowPanel(SKCanvas canvas, DoorOrientation orientation, Vector2 startPoint, Vector2 endPoint, Door door, Room? room, bool dim)
    {
        // Start and End variants both collapse to In or Out, because panes have no hinge side; any
        // other value defaults to Out.
        var orientation2 = orientation switch
        {
            DoorOrientation.StartOut or DoorOrientation.EndOut => WindowOrientation.Out,
            DoorOrientation.StartIn or DoorOrientation.EndIn => WindowOrientation.In,
            _ => WindowOrientation.Out
        };

        _windowRenderer.RenderWindowPane(canvas, door, room, startPoint, endPoint, orientation2, dim);
    }
}
