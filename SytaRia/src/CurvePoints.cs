/*
 * Fits a circular arc to 2D points and stores its measures and sample points. FitThreePoints finds
 * the center directly from three points. FitPoints instead lets Solver.mp_lm search for one signed
 * offset of the center along the perpendicular of the first-to-last chord, scoring candidates
 * through ComputeResiduals and an OptimizerContext. Both then call ComputeCurve, which fills the
 * public fields, rotates Center and the samples by the conjugate of q3Rot, and appends to Samples.
 */
using SytaRia.Optimizer;
using System.Numerics;

internal class CurvePoints
{
    public float Radius, Diameter, Circumference, Area, AbsSweepAngle;
    public float ArcLength, SegmentArea, ChordLength, Confidence;
    public int ResultCode;
    public Vector3 Center;
    /// <summary>
    /// Angles here are degrees in the unrotated fitting plane; QuaternionMath holds the arc height,
    /// the radius minus the center-to-chord distance.
    /// </summary>
    public float StartAngle, EndAngle, MidAngle, SweepAngle, QuaternionMath;
    /// <summary>
    /// Each ComputeCurve call appends to this list; nothing here clears it.
    /// </summary>
    public List<Vector3> Samples = [];
    public CurvePoints() {}

    internal bool FitThreePoints(List<Vector2> points, Quaternion q3Rot, bool fixDoorHack)
    {
        if (points.Count != 3)
        {
            return false;
        }

        var rOrtho = VectorExtensions2.Normalized2D(points[0] - points[1]);
        var rMid = (points[0] + points[1])/2;
        var eOrtho = VectorExtensions2.Normalized2D(points[1] - points[2]);
        var eMid = (points[1] + points[2])/2;

        // Lines through each chord's midpoint along its direction turned by QuarterTurnZ are
        // intersected; the intersection FF becomes the center and its distance to points[0] the
        // radius.
        Quaternion q = QuaternionExtensions.QuarterTurnZ;
        var rOrthoRot = VectorExtensions2.RotateAroundPoint2D(rOrtho, Vector2.Zero, q);
        var eOrthoRot = VectorExtensions2.RotateAroundPoint2D(eOrtho, Vector2.Zero, q);

        var FF = SegmentGeometry.LineIntersectionPoint(rMid, rOrthoRot, eMid, eOrthoRot);
        if (FF == null)
        {
            return false;
        }
        Vector2 op0 = points[0] - FF.Value;
        float la = op0.Length();

        ResultCode = 0;
        Confidence = 100f;
        ComputeCurve(points, q3Rot, FF.Value, la, fixDoorHack);
        return true;
    }

    internal bool FitPoints(List<Vector2> alVals, Quaternion q3Rot, bool fixDoorHack)
    {
        if (alVals.Count == 3)
        {
            return(FitThreePoints(alVals, q3Rot, fixDoorHack));
        }

        // One parameter R, and residuals only for interior points, because any center on the
        // chord's perpendicular is equally far from the first and last points.
        int n = alVals.Count - 2;
        int m = 1;

        System.Numerics.Vector2 pF0 = alVals.First();
        System.Numerics.Vector2 pFl = alVals.Last();
        System.Numerics.Vector2 mitte = (pF0 + pFl) / 2;
        Vector2 normalE = Vector2.Normalize(pFl - pF0);
        // (1, -x/y) has zero dot product with the chord direction (x, y), so normMid is
        // perpendicular to the chord; a horizontal chord uses (0, 1) directly.
        Vector2 normMid = normalE.Y == 0 ? new Vector2(0, 1) : Vector2.Normalize(new Vector2(1, -normalE.X / normalE.Y));

        double[] fitParam = new double[1];
        ScanRecord[]? pars = null;

        LayoutMetrics config = new();
        config.MaxIterations = 100;

        SampleBuffer rser = new(m);
        rser.FinalResiduals = new double[n];

        // ComputeResiduals reads the points, chord midpoint and perpendicular only from this
        // context.
        var ctx = new OptimizerContext(alVals, mitte, normMid, alVals.Count - 2);

        config.CostTolerance = 9.999999960041972E-12;
        config.StepTolerance = 9.999999717180685E-10;
        config.Top = 9.999999717180685E-10;
        config.Right = 9.999999717180685E-10;
        config.Bottom = 9.999999717180685E-10;

        int ret = Solver.mp_lm(
                    ComputeResiduals, n, m, fitParam, pars, config, ctx, ref rser, null);

        // Worked case: points (0,0), (1,1), (2,0) give mitte (1,0) and normMid (0,1); the residual
        // |1-R| - sqrt(1+R²) is zero at R = 0, so the center is (1,0) and the radius 1.
        float R = (float)fitParam[0];
        Vector2 center = mitte + normMid * R;

        Vector2 dist = alVals[0] - center;
        float radius = dist.Length();

        if (rser.FinalResiduals == null)
        {
            throw new NullReferenceException("Result.resid can't be null here");
        }

        // Confidence is 100 minus the worst residual as a percent of radius, clamped: a worst
        // residual of 0.05 at radius 1 gives 95, and a ratio of 1 or more gives 0.
        double maxRes = rser.FinalResiduals.Max(w => Math.Abs(w)) / radius;
        float fitQuality = 0f;
        if (maxRes == 0f)
        {
            fitQuality = 100f;
        }
        else if (maxRes >= 1 || maxRes < 0)
        {
            fitQuality = 0;
        }
        else
        {
            fitQuality = (float)(1f - maxRes) * 100f;
        }

        ResultCode = ret;
        Confidence = fitQuality;

        ComputeCurve(alVals, q3Rot, center, radius, fixDoorHack);
        return true;
    }
    
    internal void ComputeCurve(List<Vector2> points, Quaternion q3Rot, Vector2 center, float rad, bool fixDoorHack)
    {
        Center = VectorExtensions2.ToVector3(center, 0);
        Radius = rad;
        Diameter = 2f * rad;
        Circumference = 2f * MathF.PI * rad;
        Area = MathF.PI * rad * rad;
        var origin = VectorExtensions2.ToVector2(Center);
        var ray = new Vector2(origin.X + rad, origin.Y);

        Vector2 startVal = points.First();
        Vector2 endVal = points.Last();
        
        // Each angle comes from AngleAtVertex2D at the center between the point and a ray along
        // +X, signed by which side of the center's Y the point lies on, then brought into 0 to
        // 360.
        StartAngle = (VectorExtensions2.AngleAtVertex2D(origin, startVal, ray).ToDegrees(false) * MathF.Sign(startVal.Y - ray.Y)).Normalize360();
        EndAngle = (VectorExtensions2.AngleAtVertex2D(origin, endVal, ray).ToDegrees(false) * MathF.Sign(endVal.Y - ray.Y)).Normalize360();
        SweepAngle = EndAngle - StartAngle;
        MidAngle =( StartAngle + SweepAngle / 2).Normalize360();

        // The naive sweep may run the wrong way round, which shows when the naive MidAngle orders
        // differently from the real middle point. Start 350 and end 10 give sweep -340 and
        // MidAngle 180; a middle point at 0 orders differently, so the sweep becomes 20 and
        // MidAngle 0.
        bool dir = IsOrderedClockwise(StartAngle, MidAngle, EndAngle);

        var midPoint = points[points.Count/2];
        float midPointMagAngle = (VectorExtensions2.AngleAtVertex2D(origin, midPoint, ray).ToDegrees(false) * MathF.Sign(midPoint.Y - ray.Y)).Normalize360();
        var diffThreshold = IsOrderedClockwise(StartAngle, midPointMagAngle, EndAngle);
        if (dir != diffThreshold)
        {
            if (SweepAngle > 0)
            {
                SweepAngle -= 360;
            }
            else
            {
                SweepAngle += 360;
            }
            MidAngle = (StartAngle + SweepAngle / 2).Normalize360();
        }

        // A sweep within 0.1 of a full turn, or fixDoorHack, turns the arc into a whole circle
        // that keeps the sweep's sign.
        if (NullableComparison.ApproximatelyEqual(360, SweepAngle, 0.1f) || NullableComparison.ApproximatelyEqual(-360, SweepAngle, 0.1f) || fixDoorHack)
        {
            SweepAngle = 360 * MathF.Sign(SweepAngle);
            EndAngle = StartAngle;
            MidAngle = (StartAngle + 180).Normalize360();
        }

        AbsSweepAngle = MathF.Abs(SweepAngle);
        ArcLength = Circumference * AbsSweepAngle / 360f;

        var startPos = VectorExtensions2.OffsetByPolar(origin, Radius, StartAngle);
        var endPos = VectorExtensions2.OffsetByPolar(origin, Radius, EndAngle);
        var midPos = VectorExtensions2.OffsetByPolar(origin, Radius, MidAngle);

        ChordLength = (endPos - startPos).Length();

        float sector = Area * AbsSweepAngle / 360;
        // The triangle term 0.5·chord·r·cos(half sweep) equals 0.5·r²·sin(sweep); at r = 1 and 90
        // degrees this gives a sector of 0.785, a triangle of 0.5 and a segment of 0.285.
        SegmentArea = sector - 0.5f * ChordLength * rad * MathF.Cos((AbsSweepAngle / 2).ToRadians());
        float rad2 = Radius * Radius - ChordLength * ChordLength / 4;

        if (rad2 <= 0)
        {
            QuaternionMath = Radius;
        }
        else
        {
            QuaternionMath = Radius - MathF.Sqrt(rad2);
        }
        
        var rotorQ = Quaternion.Conjugate(q3Rot);
        Center = VectorExtensions2.RotateBy(Center, rotorQ);
        
        // Interior samples lie at most 5 degrees apart and exclude both ends: a 90 degree sweep
        // gives 17 points in 5-degree steps, 92 degrees gives 18 in steps of about 4.84. Each is
        // built around the unrotated center argument, then rotated like Center.
        var stepN = (int)MathF.Ceiling(MathF.Abs(SweepAngle) / 5) - 1;
        for (int n = 0; n < stepN; ++n)
        {
            var magAngle = StartAngle + (n + 1) * SweepAngle / (stepN + 1);
            var point = VectorExtensions2.ToVector3(VectorExtensions2.OffsetByPolar(center, Radius, magAngle), 0);
            var pointRot = VectorExtensions2.RotateBy(point, rotorQ);
            Samples.Add(pointRot);
        }
    }

    /// <summary>
    /// Residual i is how much farther point i+1 lies from the candidate center than points[0] does;
    /// df is not written and 0 is always returned.
    /// </summary>
    internal static int ComputeResiduals(double[] p, double[] f, IList<double>[] df, object prv)
    {
        if (prv == null)
            throw new ArgumentNullException(nameof(prv));

        if (prv is not OptimizerContext ctx)
            throw new NullReferenceException("Failed to get valid CurvePointsOptimizerContext");

        var points     = ctx.Points;
        var mitte      = ctx.Center;
        var normMid    = ctx.Direction;
        int n          = ctx.PointCount;

        float radius = (float)p[0];

        Vector2 center = mitte + normMid * radius;
        Vector2 dist   = points[0] - center;
        float refDist  = dist.Length();

        for (int i = 0; i < n; i++)
        {
            float delta = (points[i + 1] - center).Length() - refDist;
            f[i] = delta;
        }

        return 0;
    }

    /// <summary>
    /// Strictly rising normalized angles give false and strictly falling ones give true. Otherwise
    /// the rising path start→mid→end is summed, and the result is false when that sum is under 360:
    /// for 350, 0, 10 it is 10 + 10 = 20.
    /// </summary>
    public static bool IsOrderedClockwise(float start, float mid, float end)
    {
        if (start.Normalize360() < mid.Normalize360() && mid.Normalize360() < end.Normalize360())
        {
            return false;
        }
        if (start.Normalize360() > mid.Normalize360() && mid.Normalize360() > end.Normalize360())
        {
            return true;
        }
        if ((end - mid).Normalize360() + (mid - start).Normalize360() < 360f)
        {
            return false;
        }
        return true;
    }

    internal class OptimizerContext
    {
        public List<Vector2> Points { get; set; }
        public Vector2 Center { get; set; }
        public Vector2 Direction { get; set; }
        public int PointCount { get; set; }

        public OptimizerContext(List<Vector2> points, Vector2 center, Vector2 direction, int pointCount)
        {
            Points = points;
            Center = center;
            Direction = direction;
            PointCount = pointCount;
        }
    }
}
