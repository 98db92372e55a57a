/*
 * Supplies wall and door geometry helpers and an abstract base for floorplan detail renderers.
 * PrerenderSetup must run before any drawing, because it stores the theme, camera, colour
 * controller and selection state in protected properties. Subclasses and the helpers below read
 * those properties. The GetStart and GetEnd overloads project an opening's endpoints through the
 * camera, and the RenderMitres overloads send each opening's two mitre outlines to one private
 * drawing method. Saving and restoring from a bundle is left to subclasses.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Model.Outputs;
using MvvmCross;
using SkiaSharp;
using System.Collections.Generic;
using System.Numerics;
using SolsaVel.Core.Services.Models.FileService;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public static class FloorDetailExtensions
{
    /// <summary>
    /// Scales model thickness by the camera's UnitLength to get the drawn thickness; for example,
    /// thickness 0.5 with UnitLength 40 gives 20.
    /// </summary>
    public static float ProjectedThickness(this Wall wall, SkiaCamera camera) => wall.Thickness * camera.UnitLength;

    /// <summary>
    /// True when there is no selection at all. Otherwise it is true only if this wall is the
    /// selected wall, or if no wall is selected and the given room equals the selected room.
    /// </summary>
    public static bool IsElementSelected
    (
        this Wall element,
        bool hasSelection,
        Wall selectedElement,
        Room room,
        Room selectedRoom
    ) => !hasSelection || (!(selectedElement is null) && selectedElement == element) || (selectedElement is null && room == selectedRoom);

    /// <summary>
    /// Checks if the wall's start is within a supplied vector's radius of .25 inches
    /// </summary>
    public static bool IsStartWithinRangeOfPoint
    (
        this Wall wall,
        Vector2 point
    )
    {
        // A wall with no start point never counts as in range.
        if (!wall.StartXy.HasValue) return false;

        // anything over .25 inches away from the selection point is not worth the rendering
        double sqInchDist = System.Math.Pow(.25, 2);
        Vector2 originVector = point - wall.StartXy.Value;

        // Squared lengths are compared, so no square root is needed. The limit is 0.0625, so an
        // offset of (0.2, 0.1), with squared length 0.05, passes.
        return originVector.LengthSquared() <= sqInchDist;
    }

    public static float OpeningLength
    (
        this Door door
    ) => (door.OpeningEndPoint - door.OpeningStartPoint).Length();

    /// <summary>
    /// A missing start point is treated as the origin, so the result is then the end point's
    /// distance from (0,0).
    /// </summary>
    public static float Length(this Wall wall) => (wall.EndXy - (wall.StartXy ?? new Vector2())).Length();
}

public abstract class FloorDetailRenderer : IFloorDetailRenderer
{
    /// <summary>
    /// These properties stay null or default until PrerenderSetup assigns them.
    /// </summary>
    protected SkiaTheme Theme { get; private set; }
    protected Wall SelectedElement { get; private set; }
    protected Room SelectedRoom { get; private set; }
    protected bool HasSelection { get; private set; }
    protected Dictionary<Room, int> RoomToIndexDict { get; private set; }
    protected SkiaCamera Camera { get; private set; }
    protected IRoomColorController RoomColourController { get; private set; }

    public virtual void PrerenderSetup
    (
        SkiaTheme theme,
        SkiaCamera camera,
        IRoomColorController colorController,
        Wall selectedElement,
        Room selectedRoom,
        Dictionary<Room, int> roomToIndexDict,
        bool hasSelection
    )
    {
        Theme = theme;
        Camera = camera;
        RoomColourController = colorController;
        SelectedElement = selectedElement;
        SelectedRoom = selectedRoom;
        HasSelection = hasSelection;
        RoomToIndexDict = roomToIndexDict;
    }

    /// <summary>
    /// With flip set, the opening's end point is returned as its start, and GetEnd does the
    /// reverse. Every result is projected through Camera, so PrerenderSetup must have run first.
    /// </summary>
    protected Vector2 GetStart(Door door, bool flip = false) => flip
        ? door.OpeningEndPoint.ToProjVector2(Camera)
        : door.OpeningStartPoint.ToProjVector2(Camera);

    protected Vector2 GetEnd(Door door, bool flip = false) => !flip
        ? door.OpeningEndPoint.ToProjVector2(Camera)
        : door.OpeningStartPoint.ToProjVector2(Camera);

    protected Vector2 GetStart(Window window, bool flip = false) => flip
        ? window.OpeningEndPoint.ToProjVector2(Camera)
        : window.OpeningStartPoint.ToProjVector2(Camera);

    protected Vector2 GetEnd(Window window, bool flip = false) => !flip
        ? window.OpeningEndPoint.ToProjVector2(Camera)
        : window.OpeningStartPoint.ToProjVector2(Camera);

    protected Vector2 GetStart(StairOpening stairs, bool flip = false) => flip
        ? stairs.OpeningEndPoint.ToProjVector2(Camera)
        : stairs.OpeningStartPoint.ToProjVector2(Camera);

    protected Vector2 GetEnd(StairOpening stairs, bool flip = false) => !flip
        ? stairs.OpeningEndPoint.ToProjVector2(Camera)
        : stairs.OpeningStartPoint.ToProjVector2(Camera);

    protected void RenderMitres
    (
        SKCanvas canvas,
        Door door,
        bool dim,
        bool isUnselected
    ) => RenderMitres(canvas, door.StartMitreOutline, door.EndMitreOutline, dim, isUnselected);

    protected void RenderMitres
    (
        SKCanvas canvas,
        Window window,
        bool dim,
        bool isUnselected
    ) => RenderMitres(canvas, window.StartMitreOutline, window.EndMitreOutline, dim, isUnselected);

    protected void RenderMitres
    (
        SKCanvas canvas,
        StairOpening stairs,
        bool dim,
        bool isUnselected
    ) => RenderMitres(canvas, stairs.StartMitreOutline, stairs.EndMitreOutline, dim, isUnselected);

    private void RenderMitres
    (
        SKCanvas canvas,
        List<Vector2> startMitreOutline,
        List<Vector2> endMitreOutline,
        bool dim,
        bool isUnselected
    )
    {
        // Both outlines are projected through Camera. The using declarations dispose the paths and
        // the paint when the method returns.
        using var startMitrePath = startMitreOutline.ToSkPath(Camera);
        using var endMitrePath = endMitreOutline.ToSkPath(Camera);

        using var mitrePaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = Theme.SkiaColor,
            IsAntialias = true,
        };

        // The unselected alpha is applied first and the in-progress alpha second when dim is set.
        // Both change the same paint, so the start and end mitres always look the same.
        mitrePaint.AlphaPaintForSelectedUI(isUnselected);

        if (dim)
            mitrePaint.AlphaColorForInProgressLayer(false);

        canvas.DrawPath(startMitrePath, mitrePaint);
        canvas.DrawPath(endMitrePath, mitrePaint);
    }

    /// <summary>
    /// Each subclass decides how its state moves to and from FloorplanInformation.
    /// </summary>
    public abstract void RestoreFromBundle(FloorplanInformation data, FloorPlan plan);

    public abstract void SaveToBundle(FloorplanInformation data, FloorPlan plan);
}
