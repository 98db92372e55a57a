// Drawing: the smoothed curve that arc, circle and trace paths are drawn with.
using System.Collections.Generic;
using SkiaSharp;
using SolsaVel.Core.SkiaLib;
using Xunit;

namespace SolsaVel.Core.Tests.SkiaLib;

public class Plot2DCurveTests
{
    [Fact]
    public void TheSplineRunsThroughEveryPointInTurn()
    {
        var points = new List<float[]> { new[] { 0f, 0f }, new[] { 1f, 1f }, new[] { 2f, 0f }, new[] { 3f, 1f } };
        using var path = new SKPath();
        Plot2DCurve.CreateSpline(path, points, points.Count);

        // A move to the first point, then one cubic per segment, each ending on the next point.
        Assert.Equal(1 + 3 * (points.Count - 1), path.PointCount);
        for (int i = 0; i < points.Count; i++)
            Assert.Equal(new SKPoint(points[i][0], points[i][1]), path.Points[3 * i]);
    }
}
