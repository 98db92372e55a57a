// Drawing: trace paths, drawn through their flight points and split into segments at each default point.
using System;
using System.Linq;
using System.Numerics;
using BravaFen;
using MvvmCross;
using SkiaSharp;
using SolsaVel.Core.Services;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using Xunit;
using static BravaFen.BravodexPoint.BravodexPointTypeEnum;

namespace SolsaVel.Core.Tests.SkiaLib;

public class TracePathRendererTests
{
    public TracePathRendererTests() => Mvx.IoCProvider.RegisterSingleton<IPreferencesService>(new DefaultPreferences());

    // Projects each point onto its own X and Y.
    class Flat : IProjectionController
    {
        public int CurrentLayer { get; set; }
        public void PrerenderSetup() { }
        public Vector2 GetProjection(BravodexPoint point, SkiaCamera camera, bool groundPoint = false, int layerIndex = -1) =>
            new((float)point.XYZ[0], (float)point.XYZ[1]);
    }

    // A trace along y = 10 through the given X, numbered from 1.
    static BravodexPath Trace(params (double X, BravodexPoint.BravodexPointTypeEnum Type)[] points)
    {
        var path = (BravodexPath)Activator.CreateInstance(typeof(BravodexPath), true)!;
        path.m_Points.AddRange(points.Select((p, i) => new BravodexPoint(new[] { p.X, 10, 0 }, p.Type, i + 1)));
        return path;
    }

    [Fact]
    public void EachSegmentIsLabelledWithItsWholeLength()
    {
        var labels = new EdgeLabelController();
        labels.Invalidate();
        using var skPath = new SKPath();
        new TracePathRenderer(new Flat(), null, labels, null).AppendEdges(skPath, new SkiaCamera(), new SkiaLayerData(),
            Trace((0, Default), (1, FlightPoint), (2, Default), (3, FlightPoint), (4, Default)), null);
        Assert.Equal(new[] { SkiaLibUtils.GetLengthText(2.0), SkiaLibUtils.GetLengthText(2.0) }, labels.ReadOnlyEdgeLabels.Select(l => l.Text));
    }

    [Fact]
    public void ASingleEdgeIsDrawnUpToItsEndPoint()
    {
        var path = Trace((10, Default), (50, FlightPoint), (90, Default));
        using var theme = new AppSkiaTheme();
        using var bitmap = new SKBitmap(100, 20);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Transparent);
        new TracePathRenderer(new Flat(), null, null, null).RenderSingleEdge(theme, new SkiaCamera(), canvas,
            new BravodexEdge { Path = path, Start = path.m_Points[0], End = path.m_Points[2] });
        Assert.NotEqual(0, bitmap.GetPixel(85, 10).Alpha);
    }
}
