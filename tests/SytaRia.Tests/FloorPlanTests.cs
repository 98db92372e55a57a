using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SytaRia.Exceptions;
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.EventArgs;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Settings;
using Xunit;

public class FloorPlanTests
{
    // A pen reading at (x, y) on a wall facing (nx, ny); the engine reads the facing from the pen's
    // orientation (up turned by it, then half a turn about Y), so the orientation is built to match.
    static InputPoint Reading(int id, float x, float y, float nx, float ny, InputFeatureType? feature = null)
    {
        var pen = new Vector3(-nx, ny, 0);
        var turn = Quaternion.CreateFromAxisAngle(Vector3.Normalize(Vector3.Cross(Vector3.UnitZ, pen)), MathF.PI / 2);
        return new InputPoint(id, new Vector3(x, y, 0), turn, new Vector3(nx, ny, 0), null, feature);
    }

    // As the app's post-processing bridge does: one layer, floor-plan tools, calculation and plan.
    static FloorPlanEventArgs Build(params InputPoint[] points)
    {
        var measurement = new Measurement(new List<InputLayer> { new(0, "Base", false, points.ToList()) });
        measurement.SetUpForFloorPlan();
        var ready = new TaskCompletionSource<FloorPlanEventArgs>();
        measurement.FloorPlanReady += (_, e) => ready.TrySetResult(e);
        measurement.CreateFloorPlan();
        Assert.True(ready.Task.Wait(TimeSpan.FromSeconds(30)), "no floor plan event");
        return ready.Task.Result;
    }

    // Only the floor-plan job, on walls handed over as the calculation would; returns its log too.
    static (FloorPlanEventArgs, ConcurrentQueue<string>) Plan(params Edge[] walls)
    {
        var measurement = new Measurement();
        var layer = new MeasurementLayer(measurement, false, true) { AlignmentStatus = MeasurementLayer.AlignmentStatusEnum.Aligned, Direction = MeasurementDirection.AntiClockwise };
        measurement.Layers.Add(layer);
        foreach (var wall in walls) (wall.Type, wall.Layer) = (Edge.EdgeType.Wall, layer);
        FloorPlanEventArgs result = null;
        var log = new ConcurrentQueue<string>();
        EventHandler<LoggingEventArgs> listen = (_, e) => log.Enqueue(e.LogLine);
        measurement.FloorPlanReady += (_, e) => result = e;
        Diagnostics.LogLineAvailable += listen;
        var job = new FloorPlanAction(measurement);
        job.SetEdges(walls.ToList());
        job.Apply();
        Diagnostics.LogLineAvailable -= listen;
        return (result, log);
    }

    static Edge[] UnitSquare(params int[] ids) =>
        [new(ids[0], new Vector2(0, 0), new Vector2(1, 0)), new(ids[1], new Vector2(1, 0), new Vector2(1, 1)),
         new(ids[2], new Vector2(1, 1), new Vector2(0, 1)), new(ids[3], new Vector2(0, 1), new Vector2(0, 0))];

    [Fact]
    public void ClosedWallPathWithDoorGivesOneRoomOfFourWallsOneADoor()
    {
        var result = Build(
            Reading(1, 0.5f, 0, 0, 1), Reading(2, 1.5f, 0, 0, 1, InputFeatureType.DoorStart),
            Reading(3, 2.5f, 0, 0, 1, InputFeatureType.DoorEnd), Reading(4, 3.5f, 0, 0, 1),
            Reading(5, 4, 0.5f, -1, 0), Reading(6, 4, 2.5f, -1, 0),
            Reading(7, 3.5f, 3, 0, -1), Reading(8, 0.5f, 3, 0, -1),
            Reading(9, 0, 2.5f, 1, 0), Reading(10, 0, 0.5f, 1, 0));

        Assert.True(result.Success, $"{result.FailureReason}: {result.FailureDetail}");
        var room = Assert.Single(result.FloorPlan.Rooms);
        Assert.Equal(4, room.Walls.Count);
        var door = Assert.IsType<Door>(Assert.Single(room.Walls, w => w.FeatureType == FeatureType.Door));
        Assert.Equal(1f, Vector2.Distance(door.OpeningStartPoint, door.OpeningEndPoint), 2);
        Assert.Equal(12f, room.AreaMeterSquared, 2);
    }

    [Fact]
    public void WallPathThatDoesNotCloseFailsAsOpenShape()
    {
        var result = Build(Reading(1, 0.5f, 0, 0, 1), Reading(2, 3.5f, 0, 0, 1), Reading(3, 4, 0.5f, -1, 0), Reading(4, 4, 2.5f, -1, 0));

        Assert.False(result.Success);
        Assert.Equal(FloorPlanFailureReason.OpenShape, result.FailureReason);
    }

    [Theory]
    [InlineData(Measurement.ProjectionModeEnum.PlanView)]
    [InlineData(Measurement.ProjectionModeEnum.BestFit)]
    public async Task ProjectedCalculationKeepsTheLayersGuidePoints(Measurement.ProjectionModeEnum mode)
    {
        var measurement = new Measurement(new List<InputLayer> { new(0, "Base", false, [Reading(1, 0.5f, 0, 0, 1), Reading(2, 4, 0.5f, -1, 0), Reading(3, 3.5f, 3, 0, -1)]) });
        var ready = new TaskCompletionSource<CalculationEventArgs>();
        measurement.CalculationReady += (_, e) => ready.TrySetResult(e);
        measurement.ChangeProjection(mode);
        measurement.Calculate();

        Assert.True((await ready.Task.WaitAsync(TimeSpan.FromSeconds(30))).Success);
        Assert.NotEmpty(measurement.Layers[0].GuidePoints);
    }

    [Fact]
    public void TransposedCurveKeepsItsShapeAndLength()
    {
        var curve = new Edge(1, new Vector2(0, 0), new Vector2(2, 0), Edge.EdgeType.Curve) { CurvePoints_XYZ = [new(1, 1, 0)], CurvePoints_XY = [new(1, 1)], SourcePoints = [new() { XYZ = new(1, 0, 0) }] };
        curve.Transpose(Vector2.Zero, new Vector2(5, 0), Quaternion.Identity);

        Assert.Equal(new Vector2(6, 1), curve.CurvePoints_XY[0]);
        Assert.Equal(new Vector3(6, 0, 0), curve.SourcePoints[0].XYZ);
        Assert.Equal(2 * MathF.Sqrt(2), curve.CalculateEdgeLength(), 4);
        Assert.Equal(2 * MathF.Sqrt(2), curve.CalculateEdgeLength(false), 4);
    }

    [Fact]
    public void ReversedCurveRunsThroughItsPointsBackwards()
    {
        var curve = new Edge(1, new Vector2(0, 0), new Vector2(3, 0), Edge.EdgeType.Curve) { CurvePoints_XYZ = [new(1, 1, 0), new(2, 1, 0)], CurvePoints_XY = [new(1, 1), new(2, 1)] };
        curve.Reverse();

        Assert.Equal(new Vector2(2, 1), curve.CurvePoints_XY[0]);
        Assert.Equal(2 * MathF.Sqrt(2) + 1, curve.CalculateEdgeLength(), 4);
        Assert.Equal(2 * MathF.Sqrt(2) + 1, curve.CalculateEdgeLength(false), 4);
    }

    [Fact]
    public void ReusedEdgeLoadedFromCurveWithoutPointsDropsTheOldPoints()
    {
        var edge = new Edge(1, new Vector2(0, 0), new Vector2(2, 0), Edge.EdgeType.Curve) { CurvePoints_XYZ = [new(1, 1, 0)] };
        edge.Reset();
        edge.LoadFrom(new CoreEdge(new CorePoint { XYZ = new(3, 0, 0) }, new CorePoint(), Edge.EdgeType.Curve));

        Assert.Equal(3f, edge.CalculateEdgeLength(), 4);
    }

    [Fact]
    public void LineRotatedAroundItsStartMovesItsMidpoint()
    {
        var line = new LinearFunction(new Vector2(0, 0), new Vector2(2, 0));
        line.RotateAroundStart(MathF.PI / 2);

        Assert.Equal(0f, line.MidPoint.X, 4);
        Assert.Equal(1f, line.MidPoint.Y, 4);
    }

    [Fact]
    public void BranchingWallsFailTheFloorPlan()
    {
        var (result, log) = Plan([.. UnitSquare(1, 2, 3, 4), new Edge(5, new Vector2(1, 0), new Vector2(2, 0))]);

        Assert.False(result.Success);
        Assert.Contains(new BranchingException().Message, log);
    }

    [Fact]
    public void DuplicateWallIdsFailCompliance()
    {
        FloorPlanSettings.ComplianceEnabled = true;
        try
        {
            var (result, _) = Plan(UnitSquare(1, 2, 3, 3));

            Assert.Equal(FloorPlanFailureReason.Compliance, result.FailureReason);
            Assert.Contains(new DuplicateIdException().Message, result.FailureDetail);
        }
        finally
        {
            FloorPlanSettings.ComplianceEnabled = false;
        }
    }
}
