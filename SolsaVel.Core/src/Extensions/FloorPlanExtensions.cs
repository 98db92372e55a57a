using System.Drawing;
using System.Numerics;
using SolsaVel.Core.GarneRio.Post;
using BravaFen.Utils;
using SytaRia.Model;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;

namespace SolsaVel.Core.Extensions;

/// <summary>
/// Extension helpers for floor plans, walls, feature types and rooms, built on the plan's own
/// geometry types.
/// </summary>
public static class FloorPlanExtensions
{
    /// <summary>
    /// Returns the <see cref="Door"/> closest to an anchor position.
    /// </summary>
    public static Door? NearestDoorToAnchor(this FloorPlan plan, Anchor? anchor)
    {
        // A missing anchor gives no door, before the plan is touched.
        if (anchor == null)
        {
            return null;
        }

        Door? closest = null;
        var minDist = float.MaxValue;
        var doors = plan?.Walls?.Where(x => x is Door).Cast<Door>();

        foreach (var door in doors)
        {
            var doorPosition = door.Midpoint();
            var distance = Vector3.Distance(anchor.Value.XYZ, doorPosition);
            // Strict comparison, so on equal distances the door met first in the wall list wins.
            if (distance >= minDist)
            {
                continue;
            }

            minDist = distance;
            closest = door;
        }

        return closest;
    }

    public static Vector3 Midpoint(this Wall wall)
    {
        // A missing start counts as the origin. Start (0,0,0) and end (4,2,0) give (2,1,0).
        return wall.StartXyz.GetValueOrDefault() + (wall.EndXyz - wall.StartXyz.GetValueOrDefault()) / 2;
    }

    public static bool IsJustAWall(this Wall wall)
    {
        // Any wall that is not a door, window or stair opening counts as a plain wall.
        return wall is not Door and not Window and not StairOpening;
    }

    /// <summary>
    /// Only these three types count as symmetrical; every other type, including unknown ones, gives
    /// false.
    /// </summary>
    public static bool IsSymetrical(this FloorPlanFeatureType type)
    {
        switch (type)
        {
            // symetrical
            case FloorPlanFeatureType.Door_Double:
            case FloorPlanFeatureType.Door_Patio:
            case FloorPlanFeatureType.Window_DoubleOpening:
                return true;

            default:
                return false;
        }
    }

    public static bool IsIgnoreLine(this Wall wall)
    {
        return wall?.Type == Edge.EdgeType.IgnoreLine;
    }

    /// <summary>
    /// Checks if a <see cref="FloorPlanFeatureType" /> is a door or otherwise an opening in a wall.
    /// <br/> Stairs are not considered as doors at this point in time.
    /// </summary>
    /// <param name="wall">the type we are checking.</param>
    public static bool IsDoor(this FloorPlanFeatureType wall)
    {
        // Window_DoubleOpening is not a door here, although it counts as symmetrical.
        switch (wall)
        {
            case FloorPlanFeatureType.Door_Single:
            case FloorPlanFeatureType.Door_TwoThird:
            case FloorPlanFeatureType.Door_French:
            case FloorPlanFeatureType.Door_Double:
            case FloorPlanFeatureType.Door_Patio:
            case FloorPlanFeatureType.Door_Bifold:
            case FloorPlanFeatureType.Door_Open:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Checks if a <see cref="FloorPlanFeatureType" /> is a window.
    /// </summary>
    /// <param name="wall">the type we are checking.</param>
    public static bool IsWindow(this FloorPlanFeatureType wall)
    {
        return wall == FloorPlanFeatureType.Window_DoubleOpening;
    }

    /// <summary>
    /// Checks if a <see cref="FloorPlanFeatureType" /> is a wall.
    /// </summary>
    /// <param name="wall">the type we are checking.</param>
    public static bool IsWall(this FloorPlanFeatureType wall)
    {
        return wall == FloorPlanFeatureType.Wall_Default;
    }

    /// <summary>
    /// Checks if a <see cref="FloorPlanFeatureType" /> are stairs.
    /// </summary>
    /// <param name="wall">the type we are checking.</param>
    public static bool IsStairs(this FloorPlanFeatureType wall)
    {
        return wall == FloorPlanFeatureType.Stairs_Default;
    }

    /// <summary>
    /// Generates a color from a <see cref="Room"/> id.
    /// </summary>
    /// <param name="room"><see cref="Room"/> to generate the color from based on id</param>
    /// <returns><see cref="SKColorF"/></returns>
    public static SKColorF Color(this Room room)
    {
        var id = room?.Id ?? 0;
        return Color(id);
    }

    /// <summary>
    /// Generates a color from an int id.
    /// </summary>
    /// <param name="id"><see cref="int"/> id to generate the color from</param>
    /// <returns><see cref="SKColorF"/></returns>
    public static SKColorF Color(this int id)
    {
        // A seeded Random makes the colour depend only on the id, so a room keeps its colour
        // between draws. A null room uses id 0, i.e. seed 100.
        var random = new Random(id + 100);

        const int minHue = 0;
        const int maxHue = 360;

        const int minSaturation = 45;
        const int maxSaturation = 75;

        const int minValue = 60;
        const int maxValue = 90;

        // Next(max) excludes max, so hue is 0 to 359. The +1 makes the other upper bounds
        // inclusive: saturation 45 to 75, value 60 to 90, on the 0 to 100 scale of FromHsv.
        var hue = random.Next(maxHue);
        var saturation = random.Next(minSaturation, maxSaturation + 1);
        var value = random.Next(minValue, maxValue + 1);

        return SKColorF.FromHsv(hue, saturation, value);
    }

    public static Vector2 Center(this FloorPlan plan)
    {
        // Growing to the minimum size is symmetric, so it never moves the centre.
        RectangleF bounds = plan.Bounds(3f);
        return new Vector2(
            bounds.Left + bounds.Width / 2,
            bounds.Top + bounds.Height / 2);
    }

    /// <summary>
    /// Returns the bounds that contains an entire floorplan
    /// respecting the minimum scale.
    /// </summary>
    public static RectangleF Bounds(this FloorPlan plan, float minSize = 3f)
    {
        var minX = float.MaxValue;
        var minY = float.MaxValue;

        var maxX = float.MinValue;
        var maxY = float.MinValue;

        // A wall with no start point adds the origin to the bounds.
        foreach (var vertex in plan.Walls
                     .SelectMany(x => new[] {x.StartPoint.GetValueOrDefault(), x.EndPoint}))
        {
            if (vertex.X < minX) minX = vertex.X;
            if (vertex.X > maxX) maxX = vertex.X;

            if (vertex.Y < minY) minY = vertex.Y;
            if (vertex.Y > maxY) maxY = vertex.Y;
        }

        // With no vertex at all the bounds are those of the origin.
        if (minX > maxX) minX = minY = maxX = maxY = 0;

        var bounds = new RectangleF(
            minX, minY, maxX - minX, maxY - minY);
        return MinFloorplanSize(bounds, minSize);
    }

    /// <summary>
    /// Limits a rectangle so that it doesn't get
    /// smaller than a given dimension.
    /// </summary>
    /// <param name="rect">The rectangle</param>
    /// <param name="minSize">The minimum size.</param>
    public static RectangleF MinFloorplanSize(
        this RectangleF rect, float minSize = 2f)
    {
        // The same minimum applies to both width and height.
        return rect.MinSize(new SizeF(minSize, minSize));
    }

    /// <summary>
    /// Increase a rectangle size
    /// </summary>
    /// <returns> <see cref="RectangleF"/> measure of increase</returns>
    public static RectangleF MinSize(this RectangleF rect, SizeF size)
    {
        // RectangleF.Inflate adds the amount to each side and keeps the centre. For example, width
        // 1 with a minimum of 3 gives 2 per side, so the result ends up 5 wide.
        var xInflate = rect.Width < size.Width
            ? size.Width - rect.Width
            : 0;

        var yInflate = rect.Height < size.Height
            ? size.Height - rect.Height
            : 0;

        // RectangleF is a struct, so only this copy changes; the caller's rectangle stays as it
        // was.
        rect.Inflate(xInflate, yInflate);
        return rect;
    }

    /// <summary>
    /// Returns the bounds that contains an entire room
    /// respecting the minimum scale.
    /// </summary>
    public static RectangleF Bounds(this Room room, float minSize = 2f)
    {
        return room.Outline.Bounds(minSize);
    }

    /// <summary>
    /// Returns the bounds that contains an entire <see cref="Wall"/>
    /// respecting the minimum scale.
    /// </summary>
    public static RectangleF Bounds(this Wall wall, float minSize = 2f)
    {
        return wall.Outline.Bounds(minSize);
    }

    /// <summary>
    /// Returns the bounds that contains an entire
    /// list of vertices making up an outline
    /// respecting the minimum scale.
    /// </summary>
    public static RectangleF Bounds(
        this List<Vector2> outline, float minSize = 2f)
    {
        var minX = float.MaxValue;
        var minY = float.MaxValue;

        var maxX = float.MinValue;
        var maxY = float.MinValue;

        foreach (var vertex in outline)
        {
            if (vertex.X < minX) minX = vertex.X;
            if (vertex.X > maxX) maxX = vertex.X;

            if (vertex.Y < minY) minY = vertex.Y;
            if (vertex.Y > maxY) maxY = vertex.Y;
        }

        // With no vertex at all the bounds are those of the origin.
        if (minX > maxX) minX = minY = maxX = maxY = 0;

        var bounds = new RectangleF(
            minX, minY, maxX - minX, maxY - minY);
        return MinFloorplanSize(bounds, minSize);
    }

    /// <summary>
    /// Given a list of walls, creates an outline.
    /// </summary>
    /// <param name="walls">List of walls</param>
    /// <returns>A list of vertices representing the outline</returns>
    public static List<Vector2> Outline(
        this List<Wall> walls)
    {
        var outline = new List<Vector2>();

        // A null or empty wall list gives a new empty outline.
        if (walls == null || !walls.Any())
        {
            return outline;
        }

        // Only the first wall's start is used, and each wall then adds its end, so three walls
        // give four points in list order. A missing first start becomes the origin.
        outline.Add(walls?.FirstOrDefault()?.StartXy ?? Vector2.Zero);
        outline.AddRange(walls.Select(x => x.EndXy));
        return outline;
    }

    /// <summary>
    /// Mirrors an outline about a wall.
    /// </summary>
    /// <param name="outline">The outline to be mirrored</param>
    /// <param name="door">The wall to deviate to</param>
    /// <returns>The transformed outline</returns>
    public static List<Vector2> Mirror(
        this List<Vector2> outline, Wall? door)
    {
        if (door == null)
        {
            // With no door the same list instance comes back, not a copy.
            return outline;
        }

        // A door without a start point mirrors about a line from the origin.
        var lineStart = door.StartXy ?? Vector2.Zero;
        var lineEnd = door.EndXy;

        return Mirror(outline, lineStart, lineEnd);
    }

    /// <summary>
    /// Mirrors an outline about a mirror line.
    /// </summary>
    /// <param name="outline">The outline to be mirrored</param>
    /// <param name="lineStart">The mirror line start point</param>
    /// <param name="lineEnd">The mirror line end point</param>
    /// <returns>The mirrored outline</returns>
    public static List<Vector2> Mirror(
        this List<Vector2> outline, Vector2 lineStart, Vector2 lineEnd)
    {
        var mirrored = new List<Vector2>();
        // A null or empty outline gives a new empty list, never null.
        if (outline == null || !outline.Any())
        {
            return mirrored;
        }

        foreach (var vertex in outline)
        {
            mirrored.Add(Mirror(vertex, lineStart, lineEnd));
        }

        return mirrored;
    }

    private static Vector2 Mirror(Vector2 p, Vector2 start, Vector2 end)
    {
        var xLine = end.X - start.X;
        var yLine = end.Y - start.Y;

        // d and d1 are cos 2θ and sin 2θ of the line's angle. The line must have non-zero length,
        // because start == end gives 0/0 and NaN. For the line (0,0) to (1,0), d = 1 and d1 = 0,
        // so (2,3) maps to (2,-3).
        var d = (xLine * xLine - yLine * yLine) / (xLine * xLine + yLine * yLine);
        var d1 = 2 * xLine * yLine / (xLine * xLine + yLine * yLine);
        var reflectX = d * (p.X - start.X) + d1 * (p.Y - start.Y) + start.X;
        var reflectY = d1 * (p.X - start.X) - d * (p.Y - start.Y) + start.Y;

        return new Vector2(reflectX, reflectY);
    }

    public static bool ApproximatelySame(this Wall? wall, Wall? other)
    {
        if (wall != null && other == null)
        {
            return false;
        }

        if (wall == null && other != null)
        {
            return false;
        }

        // Reaching here with wall null means other is null too, and two missing walls do not count
        // as the same.
        if (wall == null)
        {
            return false;
        }

        // Both the WallType value and the runtime class must match.
        if (wall.WallType != other.WallType)
        {
            return false;
        }

        if (wall.GetType() != other.GetType())
        {
            return false;
        }

        // Comparing squared lengths avoids a square root. The 0.25 margin squared is 0.0625.
        const float ERROR_MARGIN = 0.25f;
        const float SQUARED_ERROR_MARGIN = ERROR_MARGIN * ERROR_MARGIN;

        var wallStart = wall.StartXyz ?? Vector3.Zero;
        var wallEnd = wall.EndXyz;

        var otherStart = other.StartXyz ?? Vector3.Zero;
        var otherEnd = other.EndXyz;

        // Start is compared with start and end with end, so the same wall stored reversed does not
        // match.
        var endDifference = otherEnd - wallEnd;

        if (endDifference.LengthSquared() > SQUARED_ERROR_MARGIN)
        {
            return false;
        }

        var startDifference = otherStart - wallStart;
        if (startDifference.LengthSquared() > SQUARED_ERROR_MARGIN)
        {
            return false;
        }

        return true;
    }
}
