using System;
using System.Collections.Generic;
using System.Linq;
using BravaFen;
using Xunit;

public class BravaFenTests
{
    // Device at rest with gravity on z; each move is a smooth push of `dist` metres over 2 s.
    static BravodexEngine MeasureSquare()
    {
        var engine = new BravodexEngine(new BravodexEngineOptions(DeviceModel.CreateBravodexONE()) { MeasurementType = BravodexModes.Points3D });
        double t = 0, dt = 0.01;
        int k = 0;
        void Sample(double ax, double ay)
        {
            engine.AddSensorSample(SensorType.GYRO, new double[] { 0, 0, 0 }, t);
            engine.AddSensorSample(SensorType.ACCEL, new double[] { ax + 1e-4 * Math.Sin(k), ay + 1e-4 * Math.Cos(k), 9.81 }, t);
            t += dt; k++;
        }
        void Still() { for (int i = 0; i < 300; i++) Sample(0, 0); }
        void Move(double dx, double dy) { for (int i = 0; i < 200; i++) { double a = 2 * Math.PI / 4 * Math.Sin(2 * Math.PI * i * dt / 2); Sample(a * dx, a * dy); } }
        Still(); Move(1, 0); Still(); Move(0, 1); Still(); Move(-1, 0); Still(); Move(0, -1); Still();
        return engine;
    }

    // Still, a 1 m push along x with a 25 m/s² knock then a 45 m/s² knock late in it, still; yawing at `yaw` while moving.
    static BravodexResult MeasureKnockedMove(double yaw)
    {
        var engine = new BravodexEngine(new BravodexEngineOptions(DeviceModel.CreateBravodexONE()) { MeasurementType = BravodexModes.Points3D });
        double t = 0, dt = 0.01;
        int k = 0;
        void Sample(double ax, double wz)
        {
            engine.AddSensorSample(SensorType.GYRO, new double[] { 0, 0, wz }, t);
            engine.AddSensorSample(SensorType.ACCEL, new double[] { ax + 1e-4 * Math.Sin(k), 1e-4 * Math.Cos(k), 9.81 }, t);
            t += dt; k++;
        }
        for (int i = 0; i < 300; i++) Sample(0, 0);
        for (int i = 0; i < 200; i++) Sample(i == 120 ? 25 : i == 160 ? 45 : 2 * Math.PI / 4 * Math.Sin(2 * Math.PI * i * dt / 2), yaw);
        for (int i = 0; i < 300; i++) Sample(0, 0);
        return engine.GetResult();
    }

    // A result built from measured points at the given plan positions, one Dot2Dot path.
    static BravodexResult Shape(params double[][] xy)
    {
        var r = new BravodexResult();
        for (int i = 0; i < xy.Length; i++)
            r.InternalPoints.Add(new BravodexInternalPoint { ID = i + 1, Timestamp = i + 1, IsPausePoint = true, Quat = new double[] { 1, 0, 0, 0 }, XYZ_LF = new double[] { xy[i][0], xy[i][1], 0 } });
        r.CalculatePoints(false);
        return r;
    }

    static double[] P(double x, double y) => new[] { x, y };

    [Fact]
    public void EngineTurnsSamplesOfAWalkedSquareIntoAClosedSquarePath()
    {
        var result = MeasureSquare().GetResult();
        Assert.Equal(5, result.Points.Count);
        Assert.Equal(4.0, result.DistanceToDate, 1);
        Assert.True(result.IsClosedShape || result.ErrorPercentage < 1);
        var area = (BravodexPolygonAreaResult)result.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.PolygonArea);
        Assert.Equal(1.0, area.Area, 1);
    }

    [Theory]
    [InlineData(0.0)] // no turn: the constant-rate correction ramp
    [InlineData(5.0)] // turning: the rotation-weighted ramp
    public void HarderKnockLaterInAMoveTurnsTheCrashWarningIntoAnError(double yaw)
    {
        var crash = MeasureKnockedMove(yaw).InternalPoints.SelectMany(p => p.Warnings).Single(w => w.WarningType == BravodexWarning.BravodexWarningType.CrashImpact);
        Assert.Equal((8, BravodexWarning.WarningLevel.Error), (crash.LevelDetail, crash.Level));
    }

    [Fact]
    public void AccelerationBeyondTheDeviceMaximumRaisesASaturationError()
    {
        var model = DeviceModel.CreateBravodexONE();
        model.MaxAccelMS2 = 20;
        var engine = new BravodexEngine(new BravodexEngineOptions(model));
        var errors = new List<BravodexErrorArgs.BravodexErrorType>();
        engine.Error += (s, e) => errors.Add(e.ErrorType);
        Assert.True(engine.AddSensorSample(SensorType.ACCEL, new double[] { 30, 0, 9.81 }, 0));
        Assert.Equal(new[] { BravodexErrorArgs.BravodexErrorType.SaturationAccel }, errors);
    }

    [Fact]
    public void SamplesFlaggedWhenMovementStartsAreProcessedAgain()
    {
        // Only the last pause's tail, not yet reached by processing, may still wait.
        var points = MeasureSquare().accelProcessor.Points;
        Assert.DoesNotContain(points.SkipLast(300), s => s.HasAccel);
    }

    [Fact]
    public void CompressStreamWritesItsBlocksWhenClosed()
    {
        var output = new System.IO.MemoryStream();
        System.IO.Stream stream = new Compression.CompressStream(output);
        stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
        stream.Dispose();
        Assert.NotEmpty(output.ToArray());
    }

    [Fact]
    public void CompressStreamFlushWritesAnEmptyStoredBlockLikeTheDeflater()
    {
        var flushed = new System.IO.MemoryStream();
        new Compression.CompressStream(flushed).Flush();
        var stored = new System.IO.MemoryStream();
        new Compression.Deflater(stored).WriteStoredBlock(new byte[0], 0, 0, false);
        Assert.Equal(stored.ToArray(), flushed.ToArray());
    }

    [Fact]
    public void SnapXYTurnsTheRoomSoTheDatumLiesOnTheXAxis()
    {
        var r = Shape(P(0, 0), P(Math.Sqrt(3), 1), P(1, 3));
        r.DatumPoint = r.Points[1];
        r.AddTool(new BravodexSnapXYTool());
        r.CalculatePoints(false);
        Assert.Equal(0.0, r.DatumPoint.XYZ[1], 6);
        Assert.Equal(2.0, r.DatumPoint.XYZ[0], 6);
    }

    [Fact]
    public void MergePointsPullsTheFinishOntoTheStartInProportionToPathLength()
    {
        var r = Shape(P(0, 0), P(1, 0), P(1, 1), P(0, 1), P(0.2, 0));
        r.AddTool(new BravodexMergePointsTool());
        r.CalculatePoints(false);
        Assert.Equal(0.0, r.Points.Last().XYZ[0], 6);
        // The first corner is 1 m along a path of 3 + 1.0198 m, so it takes that share of the 0.2 m gap.
        Assert.Equal(1.0 - 0.2 / (3 + Math.Sqrt(1.04)), r.Points[1].XYZ[0], 6);
    }

    [Fact]
    public void CornerToolReplacesTheCutCornerByTheMeetingPointOfItsLines()
    {
        var r = Shape(P(0, 0), P(1, 0), P(2, 0), P(3, 1), P(3, 2), P(3, 3));
        r.AddTool(new BravodexCornerExtrapolationTool(r.Points[2], r.Points[3], r));
        r.CalculatePoints(false);
        var corner = r.Points.Single(p => p.IsExtrapolated);
        Assert.Equal(3.0, corner.XYZ[0], 6);
        Assert.Equal(0.0, corner.XYZ[1], 6);
        Assert.Equal(BravodexPoint.BravodexPointTypeEnum.IgnorePoint, r.Points.Single(p => p.ID == 3).BravodexPointType);
    }

    [Fact]
    public void ArcPathIsFittedToTheCircleThroughItsPoints()
    {
        var pts = Enumerable.Range(0, 7).Select(i => P(2 * Math.Cos(i * Math.PI / 8), 2 * Math.Sin(i * Math.PI / 8))).ToArray();
        var r = Shape(pts);
        Assert.Equal(BravodexResult.AddPathResult.Success, r.ChangePathType(r.Paths[0], BravodexPath.BravodexPathType.Arc));
        Assert.Equal(2.0, r.Paths[0].ArcResult.Radius, 3);
        // The segment between the 135 degree arc and its chord is R^2/2 (θ - sin θ).
        Assert.Equal(2 * (3 * Math.PI / 4 - Math.Sin(3 * Math.PI / 4)), r.Paths[0].ArcResult.SegmentArea, 3);
    }

    [Fact]
    public void WallToolTurnsPointsHeldAgainstWallsIntoWallsMeetingAtCorners()
    {
        // The device is tilted onto its side and turned to face each wall of a 4 x 3 room.
        double[] Facing(double yawDeg) => QuaternionMath.Multiply(new[] { Math.Cos(yawDeg * Math.PI / 360), 0, 0, Math.Sin(yawDeg * Math.PI / 360) }, new[] { Math.Cos(Math.PI / 4), Math.Sin(Math.PI / 4), 0, 0 });
        var at = new (double x, double y, double yaw)[] { (0.5, 0, 0), (1.5, 0, 0), (3, 0, 0), (4, 0.5, 90), (4, 2, 90), (3.5, 3, 180), (1, 3, 180) };
        var r = new BravodexResult();
        for (int i = 0; i < at.Length; i++)
            r.InternalPoints.Add(new BravodexInternalPoint { ID = i + 1, Timestamp = i + 1, IsPausePoint = true, Quat = Facing(at[i].yaw), XYZ_LF = new[] { at[i].x, at[i].y, 0 } });
        r.AddTool(new BravodexWallExtrapolationTool());
        r.CalculatePoints(false);
        var corners = r.Paths.Single().WallPoints.Select(p => (Math.Round(p.XYZ[0], 6), Math.Round(p.XYZ[1], 6)));
        Assert.Equal(new[] { (0.5, 0.0), (4.0, 0.0), (4.0, 3.0), (1.0, 3.0) }, corners);
        Assert.Equal(9.5, r.DistanceToDate, 6);
    }

    [Fact]
    public void WallPathThatDoublesBackPastAWarningIsRecalculated()
    {
        // Along one face of a thin wall and back along the other; the turning point carries a warning.
        double[] Facing(double yawDeg) => QuaternionMath.Multiply(new[] { Math.Cos(yawDeg * Math.PI / 360), 0, 0, Math.Sin(yawDeg * Math.PI / 360) }, new[] { Math.Cos(Math.PI / 4), Math.Sin(Math.PI / 4), 0, 0 });
        var at = new (double x, double y, double yaw)[] { (0.5, 0, 0), (1.5, 0, 0), (3, 0, 0), (2.5, 0.2, 180), (1.5, 0.2, 180), (0.5, 0.2, 180) };
        var r = new BravodexResult();
        for (int i = 0; i < at.Length; i++)
            r.InternalPoints.Add(new BravodexInternalPoint { ID = i + 1, Timestamp = i + 1, IsPausePoint = true, Quat = Facing(at[i].yaw), XYZ_LF = new[] { at[i].x, at[i].y, 0 } });
        r.InternalPoints[2].Warnings.Add(new BravodexWarning { PointID = 3, WarningType = BravodexWarning.BravodexWarningType.LowSpeed, Level = BravodexWarning.WarningLevel.Warning });
        r.CalculatePoints(false);
        Assert.Equal(BravodexResult.AddPathResult.Success, r.ChangePathType(r.Paths[0], BravodexPath.BravodexPathType.Wall));
        r.CalculatePoints(false);
        var corners = r.Paths.Single().WallPoints.Select(p => (Math.Round(p.XYZ[0], 6), Math.Round(p.XYZ[1], 6)));
        Assert.Equal(new[] { (0.5, 0.0), (3.0, 0.0), (0.5, 0.2) }, corners);
    }

    [Fact]
    public void VolumeUnderARampSurfaceIsTheIntegralOfItsHeight()
    {
        // Rising 1 m over 1 m from a 4 m wide foot to a 2 m wide top: the integral of y (4 - 2y) is 4/3 m³.
        var ramp = new BravaFen.Delaunay.BravodexSurface(new List<BravodexPoint> { new(new[] { 0.0, 0, 0 }), new(new[] { 4.0, 0, 0 }), new(new[] { 3.0, 1, 1 }), new(new[] { 1.0, 1, 1 }) });
        Assert.Equal(4.0 / 3, ramp.CalculateVolume(0f, null).CutVolume, 4);
    }

    [Fact]
    public void VerticesAtTheSamePointAreOneInAHashSet()
    {
        var set = new HashSet<BravaFen.Delaunay.Vertex> { new(new System.Numerics.Vector3(1, 2, 3)), new(new System.Numerics.Vector3(1, 2, 3)) };
        Assert.Single(set);
    }

    [Fact]
    public void AngleBetweenSurfacesFacingTheSameWayKeepsThePointsWhereTheyAre()
    {
        // Both modules lie flat, the second turned a quarter about its normal, so the normals are parallel.
        var r = Shape(P(0, 0), P(1, 0));
        r.Points[1].Quat = new[] { Math.Cos(Math.PI / 4), 0, 0, Math.Sin(Math.PI / 4) };
        var o = r.GetBravodexOrientation(r.Points[0], r.Points[1], BravodexOrientationView.AngleBetweenSurfaces);
        Assert.Equal(new[] { 1.0, 0, 0 }, o.Point2.XYZ);
    }

    [Fact]
    public void LevelSurfaceHasNoContourLines()
    {
        var level = new BravaFen.Delaunay.BravodexSurface(new List<BravodexPoint> { new(new[] { 0.0, 0, 0 }), new(new[] { 1.0, 0, 0 }), new(new[] { 1.0, 1, 0 }), new(new[] { 0.0, 1, 0 }) });
        Assert.Empty(level.CalculateContourLines(0.1f));
    }

    [Fact]
    public void SavedToolsAndPathsRebuildTheSameResult()
    {
        var r = Shape(P(0, 0), P(1, 0), P(2, 0), P(3, 1), P(3, 2));
        r.AddTool(new BravodexRotateTranslateTool(0.5, new double[] { 1, 0.25, 0 }));
        r.CalculatePoints(false);
        var copy = new BravodexResult { ToolCommandsJson = Newtonsoft.Json.JsonConvert.SerializeObject(r.Tools.Select(t => t.Describe())) };
        copy.InternalPoints = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BravodexInternalPoint>>(Newtonsoft.Json.JsonConvert.SerializeObject(r.InternalPoints));
        copy.Paths.AddRange(r.Paths.Select(p => BravodexPath.FromJson(copy, p.ToJson())));
        BravaFen.Utils.BravodexCodec.NormalizeResult(copy, 200, 3);
        copy.CalculatePoints(false);
        Assert.Single(copy.Tools);
        Assert.Equal(r.DistanceToDate, copy.DistanceToDate, 9);
        Assert.Equal(r.Points.Select(p => p.XYZ[1]), copy.Points.Select(p => p.XYZ[1]), new Tol());
    }

    class Tol : IEqualityComparer<double>
    {
        public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;
        public int GetHashCode(double v) => 0;
    }
}
