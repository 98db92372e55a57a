/*
 * Builds anchor points, each a CorePoint typed as Anchor. An anchor comes from an edge's centroid
 * and normal, as a copy of another point, or from an alignment edge whose start and end points
 * ClassifyAlignment first sorts into a continuation or a door corner. CreateAnchor picks its
 * geometry from that class, places the result at Z = 0, and throws when no class fits.
 */
using SytaRia.Logging;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using System.Numerics;

internal static class AnchorBuilder
{
    // Anchor at the origin facing the world normal.
    internal static CorePoint DefaultAnchor => new(-1)
    {
        Type = CorePoint.CorePointTypeEnum.Anchor,
        XYZ = Vector3.Zero,
        Normal = VectorExtensions2.UnitZ
    };

    /// <summary>
    /// Type is set to Anchor whatever the source point's type was.
    /// </summary>
    internal static CorePoint CopyPoint(this CorePoint cp) => new(-1)
    {
        Type = CorePoint.CorePointTypeEnum.Anchor,
        XYZ = cp.XYZ,
        Quat = cp.Quat,
        Normal = cp.Normal
    };

    internal static CorePoint CreateAnchor(CoreEdge al, Edge edge)
    {
        if (al.StartPoint is null)
            throw new InvalidOperationException("Cannot get anchor if the alignment edge has no start point.");

        CorePoint retAnchor;

        AnchorType anchorType = ClassifyAlignment(al);

        Diagnostics.LogDetailed($"Anchor type: {anchorType}");
        
        if (anchorType == AnchorType.None2)
            throw new InvalidOperationException("No valid AnchorType detected.");
        
        // The anchor sits at the line's MidPoint between both XY positions; its normal is the
        // line's unit direction oriented by OrientLike against the averaged XY normals.
        if (anchorType == AnchorType.Continuation)
        {
            Vector2 pRAl = VectorExtensions2.ToVector2(al.StartPoint.XYZ);
            Vector2 pEAl = VectorExtensions2.ToVector2(al.EndPoint!.XYZ);

            LinearFunction lineAl = new(pRAl, pEAl);

            Vector2 distAl =        lineAl.MidPoint;

            Vector2 normalAlMean =  VectorExtensions2.Centroid2D(new Vector2[] { VectorExtensions2.ToVector2(al.StartPoint.Normal), VectorExtensions2.ToVector2(al.EndPoint!.Normal) });
            Vector2 normalEdgeMean =      VectorExtensions2.OrientLike(lineAl.UnitDirection, normalAlMean);

            retAnchor = new(-1)
            {
                Type = CorePoint.CorePointTypeEnum.Anchor,
                XYZ = VectorExtensions2.ToVector3(distAl, 0),
                Normal = VectorExtensions2.ToVector3(normalEdgeMean, 0)
            };
        }
        else if (anchorType == AnchorType.DoorCorner)
        {
            // Each end gives a line through its XY position built with its normal; their
            // intersection is the corner reference.
            LinearFunction lineR = new
            (
                VectorExtensions2.ToVector2(al.StartPoint.XYZ), al.StartPoint.Normal                
            );
            
            LinearFunction lineE = new
            (
                VectorExtensions2.ToVector2(al.EndPoint!.XYZ), al.EndPoint.Normal
            );

            Vector2? intersectionLine = LineIntersections.Intersect(lineR, lineE);

            if (intersectionLine == null)
                throw new InvalidOperationException("Cannot intersect functions to get door corner");

            // The corner is pushed half the edge's 2D length along the end normal: a length of 4
            // gives dist 2, moving an intersection at (5,5) with end normal (0,1) to (5,7).
            float dist = EdgeConverter.ToDirection2D(edge).Length() / 2;

            Vector2 normalEAl = VectorExtensions2.Normalized2D(VectorExtensions2.ToVector2(al.EndPoint.Normal));
            Vector2 toCorner = normalEAl * dist;
            Vector2 cornerPos = intersectionLine.Value + toCorner;

            Quaternion q = QuaternionExtensions.QuarterTurnZ;
            // The anchor normal is the end normal turned by QuarterTurnZ, then oriented by
            // OrientLike against the start normal.
            Vector2 normalEdgeMean = VectorExtensions2.OrientLike(VectorExtensions2.RotateAroundPoint2D(normalEAl, Vector2.Zero, q), VectorExtensions2.ToVector2(al.StartPoint.Normal));

            retAnchor = new(-1)
            {
                Type = CorePoint.CorePointTypeEnum.Anchor,
                XYZ = VectorExtensions2.ToVector3(cornerPos, 0),
                Normal = VectorExtensions2.ToVector3(normalEdgeMean, 0)
            };
        }
        else
            throw new NotImplementedException($"AnchorType {anchorType} is not supported");
        
        return retAnchor;
    }

    /// <summary>
    /// Folds the angle between the XY normals into 0 to 180 degrees. Under 10 degrees with
    /// endpoints under 3 units apart is Continuation, strictly between 45 and 135 is DoorCorner,
    /// and anything else is None2. Normals 90 degrees apart give DoorCorner at any distance; 5
    /// degrees apart gives Continuation at distance 2 but None2 at distance 4.
    /// </summary>
    internal static AnchorType ClassifyAlignment(CoreEdge als)
    {
        if (als.StartPoint == null)
            return AnchorType.None2;
        
        var a1Dist = (VectorExtensions2.ToVector2(als.StartPoint.XYZ) - VectorExtensions2.ToVector2(als.EndPoint!.XYZ)).Length();
        var a1Angle = MathF.Abs(VectorExtensions2.SignedAngle2D(VectorExtensions2.ToVector2(als.StartPoint.Normal), VectorExtensions2.ToVector2(als.EndPoint.Normal)).ToDegrees(false).Normalize180());
        
        if (a1Angle < 10 && a1Dist < 3)
            return AnchorType.Continuation;
        if (a1Angle > 45 && a1Angle < 135)
            return AnchorType.DoorCorner;

        return AnchorType.None2;

    }


    /// <summary>
    /// Keeps the full 3D centroid and normal, unlike CreateAnchor, which flattens to Z = 0.
    /// </summary>
    internal static CorePoint EdgeAnchor(Edge e)
    {
        Vector3 xyz = EdgeConverter.Centroid(e);
        Vector3 norm = e.EdgeNormal;

        return new(-1)
        {
            Type = CorePoint.CorePointTypeEnum.Anchor,
            XYZ = xyz,
            Normal = norm,
        };
    }

    /// <summary>
    /// Translation is this point's own position, not the offset to cpTo; that offset from VectorTo
    /// fills the third constructor argument.
    /// </summary>
    internal static CoreTransformation3 GetTransformation(this CorePoint cp, CorePoint cpTo)
    {
        Vector3 t = cp.XYZ;
        Quaternion rq = QuaternionExtensions.RotationBetweenNormals(cp, cpTo);
        Vector3 scale = VectorExtensions2.VectorTo(cp, cpTo);

        return new(t, rq, scale);
    }

    /// <summary>
    /// Positions are compared in 3D, normals only after ToVector2; both tolerances default to
    /// 0.001.
    /// </summary>
    internal static bool IsSamePoint(CorePoint c1, CorePoint c2, float accXYZ = 0.001f, float accNorm = 0.001f)
    {
        bool isXYZ = VectorExtensions2.ApproximatelyEquals3D(c1.XYZ, c2.XYZ, accXYZ);
        bool isNorm = VectorExtensions2.ApproximatelyEquals2D(VectorExtensions2.ToVector2(c1.Normal), VectorExtensions2.ToVector2(c2.Normal), accNorm);

        return isXYZ & isNorm;
    }
}
