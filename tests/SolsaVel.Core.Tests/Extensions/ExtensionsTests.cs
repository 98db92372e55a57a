// Extensions on results and floor plans.
using System.Collections.Generic;
using System.Numerics;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Extensions;
using Xunit;

namespace SolsaVel.Core.Tests.Extensions;

public class ExtensionsTests
{
    // A result or layer without paths has no points to measure.
    [Fact]
    public void AResultWithoutPathsAddsNoPointsToTheWidth()
    {
        var main = new BravodexResult { Points = { new BravodexPoint(new double[] { 0.5, 0, 0 }, id: 1), new BravodexPoint(new double[] { 2, 0, 0 }, id: 2) } };
        main.ResetPaths(BravodexPath.BravodexPathType.Dot2Dot);
        var measurement = new MeasurementResult { Result = main, Layers = { new MeasurementResultLayer { Result = new BravodexResult { Paths = null } } } };
        Assert.Equal((0.5, 2), measurement.GetPhysicalWidth());
        Assert.Equal((0.5, 2), measurement.GetPhysicalWidth(0));
        measurement.Result.Paths = null;
        Assert.Equal((double.MaxValue, double.MinValue), measurement.GetPhysicalWidth(0));
    }

    [Fact]
    public void NoResultShowsNoArea() => Assert.False(((BravodexResult)null).DisplayArea());

    [Fact]
    public void AnOutlineMirroredAboutALineKeepsItsFractions()
    {
        var mirrored = new List<Vector2> { new(0.3f, 0.4f), new(1.25f, -0.6f) }.Mirror(Vector2.Zero, Vector2.UnitX);
        Assert.Equal(new List<Vector2> { new(0.3f, -0.4f), new(1.25f, 0.6f) }, mirrored);
    }

    // An empty outline (as the mirrored room is when no room holds the door) is framed at the origin.
    [Fact]
    public void AnEmptyOutlineIsBoundedAtTheOrigin()
    {
        var bounds = new List<Vector2>().Bounds(2);
        Assert.Equal(new System.Drawing.RectangleF(-2, -2, 4, 4), bounds);
    }
}
