/*
 * Static helpers for System.Numerics vectors: compass and axis constants, transforms, centroids,
 * angles in radians, approximate comparison, polar ordering, proximity clustering and polygon
 * vertex cleanup. No state is shared, and the direction properties build a new vector on each
 * read. A few methods build on others: SortByAngle uses BoundingBoxCenter and SignedAngle2D,
 * OrientLike uses CosineSimilarity2D, ClusterByProximity uses DistanceTo2D, and
 * RemoveConsecutiveDuplicates uses ApproximatelyEquals2D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SytaRia.Model.Core;

internal static class VectorExtensions2
{
    public static Vector3 UnitX => new Vector3(1, 0, 0);
    public static Vector3 UnitY => new Vector3(0, 1, 0);
    public static Vector3 UnitZ => new Vector3(0, 0, 1);
    public static Vector2 UnitX2D => new Vector2(1, 0);
    public static Vector2 UnitY2D => new Vector2(0, 1);
    public static Vector2 North => new Vector2(0, 1);
    public static Vector2 NorthEast => Vector2.Normalize(new Vector2(1, 1));
    public static Vector2 East => new Vector2(1, 0);

    public static Vector2 SouthEast
         => Vector2.Normalize(new Vector2(1, -1));

    public static Vector2 South => new Vector2(0, -1);

    public static Vector2 SouthWest
        => Vector2.Normalize(new Vector2(-1, -1));

    public static Vector2 West => new Vector2(-1, 0);

    public static Vector2 NorthWest
       => Vector2.Normalize(new Vector2(-1, 1));

    /// <summary>
    /// Rotates about b.Origin (shift, rotate, shift back) and only then adds b.Translation; for
    /// example (2,0,0) with origin (1,0,0) and a 90° turn about Z gives (1,1,0) before translation.
    /// </summary>
    public static Vector3 ApplyTransformation(
        this Vector3 a,
        CoreTransformation3 b)
    {
        a -= b.Origin;
        a = Vector3.Transform(a, b.Rotation);
        a += b.Origin;

        a += b.Translation;

        return a;
    }

    public static Vector3 RotateBy(this Vector3 a,
         Quaternion b)
    {
        a = Vector3.Transform(a, b);
        return a;
    }

    #region Algoritmalar

    #region center

    /// <summary>
    /// The sequence is enumerated twice, and an empty one divides zero by zero, giving NaN
    /// components.
    /// </summary>
    public static Vector2 Centroid2D(this IEnumerable<Vector2> a)
    {
        Vector2 toplam = Vector2.Zero;

        foreach (Vector2 nokta in a)
        {
            toplam += nokta;
        }

        return toplam / a.Count();
    }

    public static Vector3 Centroid3D(this IEnumerable<Vector3> a)
    {
        Vector3 toplam = Vector3.Zero;

        foreach (Vector3 nokta in a)
        {
            toplam += nokta;
        }

        return toplam / a.Count();
    }

    #endregion

    #region Açı

    /// <summary>
    /// Returns the angle at vertex a between the rays to b and c, in radians within [0, π]; the dot
    /// product is clamped because rounding can push it just past ±1, where Acos returns NaN.
    /// </summary>
    public static float AngleAtVertex3D(Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 vec1 = (b - a).Normalized3D();
        Vector3 vec2 = (c - a).Normalized3D();

        float dot = Vector3.Dot(vec1, vec2);
        if (dot > 1f)
            dot = 1f;
        if (dot < -1f)
            dot = -1f;

        return (float)Math.Acos(dot);
    }

    public static float AngleAtVertex2D(Vector2 a, Vector2 b, Vector2 c)
    {
        Vector2 vec1 = (b - a).Normalized2D();
        Vector2 vec2 = (c - a).Normalized2D();

        float dot = Vector2.Dot(vec1, vec2);
        if (dot > 1f)
            dot = 1f;
        if (dot < -1f)
            dot = -1f;

        return (float)Math.Acos(dot);
    }

    #endregion

    /// <summary>
    /// Moves a by distance b toward angle c, which goes through ToRadians before Cos and Sin.
    /// </summary>
    public static Vector2 OffsetByPolar(
        this Vector2 a, float b, float c)
    {
        var radyan = c.ToRadians();

        return new(
            a.X + b * (float)Math.Cos(radyan),
            a.Y + b * (float)Math.Sin(radyan));
    }

    /// <summary>
    /// For unit inputs this is the bisecting direction; opposite inputs sum to zero, which
    /// Normalize turns into NaN.
    /// </summary>
    public static Vector2 MidpointDirection(Vector2 a, Vector2 b)
    {
        return Vector2.Normalize((a + b) / 2);
    }

    public static Vector2 ToVector2(this Vector3 a)
    {
        return new(a.X, a.Y);
    }

    public static Vector3 FlattenZ(this Vector3 a)
    {
        return new(a.X, a.Y, 0);
    }

    public static Vector3 ToVector3(this Vector2 a, float z = 0)
    {
        return new(a.X, a.Y, z);
    }

    /// <summary>
    /// Compares X and Y separately and passes epsilon through unchanged, so a null epsilon leaves
    /// the tolerance to NullableComparison.
    /// </summary>
    public static bool ApproximatelyEquals2D(this Vector2 a, Vector2 b,
        float? epsilon = null)
    {
        var xeq = NullableComparison.ApproximatelyEqual(a.X, b.X, epsilon);
        var yeq = NullableComparison.ApproximatelyEqual(a.Y, b.Y, epsilon);

        return xeq && yeq;
    }

    public static bool ApproximatelyEquals3D(Vector3 a, Vector3 b,
        float? epsilon = null)
    {
        var xeq = NullableComparison.ApproximatelyEqual(a.X, b.X, epsilon);
        var yeq = NullableComparison.ApproximatelyEqual(a.Y, b.Y, epsilon);
        var zeq = NullableComparison.ApproximatelyEqual(a.Z, b.Z, epsilon);

        return xeq && yeq && zeq;
    }

    public static Vector2 ToPlanar2D(this Vector3 a)
    {
        return new(a.X, a.Y);
    }

    public static Vector2 Add(this Vector2 a, Vector2 b)
    {
        return new(a.X + b.X, a.Y + b.Y);
    }

    /// <summary>
    /// Shifts the point so pivot b sits at the origin, rotates it, then shifts it back.
    /// </summary>
    public static Vector2 RotateAroundPoint2D(this Vector2 a, Vector2 b, Quaternion rot)
    {
        return Vector2.Transform(a - b, rot) + b;
    }

    public static Vector3 RotateAroundPoint3D(this Vector3 a, Vector2 b, Quaternion rot)
    {
        return Vector3.Transform(a - b.ToVector3(), rot) + b.ToVector3();
    }

    /// <summary>
    /// MaxMagnitude returns the component with the larger absolute value and keeps its sign, so
    /// (3,-5) gives -5.
    /// </summary>
    public static float MaxAbsComponent(this Vector2 a)
        => (float)Math.MaxMagnitude(a.X, a.Y);

    /// <summary>
    /// Polar angle of b minus that of a, in radians and not wrapped, so it lies in (-2π, 2π);
    /// a=(1,0), b=(0,1) gives π/2.
    /// </summary>
    public static float SignedAngle2D(this Vector2 a, Vector2 b)
    {
        var at = MathF.Atan2(b.Y, b.X);
        var asr = MathF.Atan2(a.Y, a.X);

        return at - asr;
    }

    public static float AngleTo2D(this Vector2 a, Vector2 b)
    {
        float dot = Vector2.Dot(a.Normalized2D(), b.Normalized2D());

        if (dot > 1f)
            dot = 1f;

        if (dot < -1f)
            dot = -1f;

        return (float)Math.Acos(dot);
    }

    public static float AngleTo3D(this Vector3 a, Vector3 b)
    {
        float dot = Vector3.Dot(a.Normalized3D(), b.Normalized3D());
        if (dot > 1f)
            dot = 1f;
        if (dot < -1f)
            dot = -1f;

        return (float)Math.Acos(dot);
    }

    #endregion

    /// <summary>
    /// Takes the midpoint of the min and max on each axis, not the average; an empty sequence makes
    /// Max throw InvalidOperationException.
    /// </summary>
    public static Vector2 BoundingBoxCenter(this IEnumerable<Vector2> a)
    {
        var xmax = a.Max(x => x.X);
        var xmin = a.Min(x => x.X);

        var x = xmax + xmin;
        x /= 2;

        var ymax = a.Max(x => x.Y);
        var ymin = a.Min(x => x.Y);

        var y = ymax + ymin;
        y /= 2;

        return new(x, y);
    }

    public static List<Vector2> SortByAngle(this IEnumerable<Vector2> a)
    {
        var merkez = a.BoundingBoxCenter();
        var acilar = new List<KeyValuePair<Vector2, float>>();
        var referans = new Vector2(1, 0); // X ekseni referans yönü

        foreach (Vector2 nokta in a)
        {
            // This is the angle from the point's direction to +X, the negative of its own polar
            // angle; a point straight above the center gives -π/2 before conversion.
            float radyan = (nokta - merkez).SignedAngle2D(referans);
            float derece = AngleExtensions.Normalize360(radyan.ToDegrees(false));

            acilar.Add(new(nokta, derece));
        }

        var L = acilar.ToList()
            .OrderBy(x => x.Value)
            .Select(x => x.Key)
            .ToList();

        return L;
    }

    public static Vector3 RotatedForward(this Quaternion a)
        => Vector3.Normalize(Vector3.Transform(VectorExtensions.UpVector, a));

    public static Quaternion RotationBetween(this Vector2 a, Vector2 b)
    {
        return QuaternionExtensions.FromZAxisDegrees(a.SignedAngle2D(b).ToDegrees(false));
    }

    public static Vector2 MirrorX(this Vector2 a)
        => new Vector2(-a.X, a.Y);

    /// <summary>
    /// Ties where |X| equals |Y| choose the X axis, and a zero dominant component counts as
    /// negative, so (0,0) is NegativeX and (3,-5) is NegativeY.
    /// </summary>
    public static Quadrant Quadrant(this Vector2 a)
    {
        bool h = Math.Abs(a.X) >= Math.Abs(a.Y);
        bool pos = h ? a.X > 0 : a.Y > 0;

        return (h, pos) switch
        {
            (true, true) => global::Quadrant.PositiveX,
            (true, false) => global::Quadrant.NegativeX,
            (false, true) => global::Quadrant.PositiveY,
            (false, false) => global::Quadrant.NegativeY,
        };
    }

    public static bool AnyNear(this IEnumerable<Vector2> a, IEnumerable<Vector2> b)
        => a.Any(x => b.Any(xx => ApproximatelyEquals2D(x, xx, 0.01f)));

    /// <summary>
    /// A zero-length vector makes the divisor zero and the result NaN.
    /// </summary>
    public static float CosineSimilarity2D(this Vector2 a, Vector2 b)
    {
        // Nokta (dot) çarpımı
        var nokta = Vector2.Dot(a, b);

        // Vektör büyüklükleri
        var aUzunluk = a.Length();
        var bUzunluk = b.Length();

        // Kosinüs = dot / (|a| * |b|)
        return nokta / (aUzunluk * bUzunluk);
    }

    public static float CosineSimilarity3D(this Vector3 a, Vector3 b)
    {
        // Nokta (dot) çarpımı
        var nokta = Vector3.Dot(a, b);

        // Vektör büyüklükleri
        var aUzunluk = a.Length();
        var bUzunluk = b.Length();

        // Kosinüs = dot / (|a| * |b|)
        return nokta / (aUzunluk * bUzunluk);
    }

    /// <summary>
    /// Flips a when it points more than 90° away from b; a similarity of zero or NaN keeps a.
    /// </summary>
    public static Vector2 OrientLike(this Vector2 a, Vector2 b)
    {
        if (a.CosineSimilarity2D(b) < 0)
            return -a;

        return a;
    }

    /// <summary>
    ///     Noktaları ait olduğu kümeye atar
    /// </summary>
    public static List<List<Vector2>> ClusterByProximity(this List<Vector2> a,
        float b)
    {
        // Each pair within distance b goes into the first group holding either point, or starts a
        // new group. Groups are never merged, and both points are appended each time, so a group
        // can hold the same point many times.
        var G = new List<List<Vector2>>();

        foreach (var nokta in a)
        {
            foreach (var kn in a)
            {
                if (nokta.DistanceTo2D(kn) < b)
                {
                    var uygunG = G.FirstOrDefault(x =>
                    x.Contains(nokta) || x.Contains(kn)
                    );

                    if (uygunG is not null)
                        uygunG.AddRange([nokta, kn]);
                    else
                        G.Add([nokta,
                            kn]);
                }
            }
        }

        //henüz hiç ona yakın nokta bulunmayan 1 li
        //singular gruploryu alıyoruz
        var oy = a.Except(G.SelectMany(x => x));

        // Except yields distinct values, so each leftover point forms one singleton group.
        foreach (var n in oy)
            G.Add([n]);

        return G;
    }

    /// <summary>
    ///     iki vector2 arasındaki uzaklık
    /// </summary>
    public static float DistanceTo2D(this Vector2 a, Vector2 b)
    {
        return (a - b).Length();
    }

    /// <summary>
    /// Crosses a with the axis of its smallest absolute component, the axis least parallel to a;
    /// the result is not normalized. For (0,0,1) the tie picks UnitY, giving (-1,0,0).
    /// </summary>
    public static Vector3 PerpendicularVector(this Vector3 a)
    {
        float ax = Math.Abs(a.X);
        float ay = Math.Abs(a.Y);
        float az = Math.Abs(a.Z);

        Vector3 seçenek = (ax < ay) ? ((ax < az) ? UnitX : UnitZ) : (ay < az ? UnitY :
            UnitZ);

        return Vector3.Cross(a, seçenek);
    }

    public static Vector3 Normalized3D(this Vector3 a)
    {
        return Vector3.Normalize(a);
    }

    public static Vector2 Normalized2D(this Vector2 a)
    {
        return Vector2.Normalize(a);
    }

    public static Vector3 VectorTo(this CorePoint a, CorePoint b)
        => b.XYZ - a.XYZ;

    public static Vector3 ProjectOnto(this Vector3 a, Vector3 b)
    {
        var bu = b.Normalized3D();
        var d = Vector3.Dot(a, bu);

        return d * bu;
    }

    /// <summary>
    /// Returns the scalar t with t·b equal to the projection of a on b; for example a=(2,2,0),
    /// b=(4,0,0) gives 8/16 = 0.5.
    /// </summary>
    public static float ProjectionFactor(this Vector3 a, Vector3 b)
    {
        return Vector3.Dot(a, b) / Vector3.Dot(b, b);
    }

    /// <summary>
    /// Treats the list as a closed ring: it drops each item approximately equal to the one
    /// PreviousItem returns, then drops the last kept item if it matches the first, so [A, A, B, A]
    /// becomes [A, B].
    /// </summary>
    public static List<Vector2> RemoveConsecutiveDuplicates(this List<Vector2> a)
    {
        ArgumentNullException.ThrowIfNull(a, "vertices");

        List<Vector2> retVal = new List<Vector2>();

        for (int i = 0; i < a.Count; i++)
        {
            var current = CircularListExtensions.WrapItem(a, i);

            if (i > 0)
            {
                var previous = CircularListExtensions.PreviousItem(a, i);

                if (ApproximatelyEquals2D(current, previous))
                    continue;
            }

            retVal.Add(current);
        }

        if (retVal.Count > 1)
        {
            if (ApproximatelyEquals2D(retVal[0], retVal[retVal.Count - 1]))
            {
                retVal.RemoveAt(retVal.Count - 1);
            }
        }

        return retVal;
    }
}
