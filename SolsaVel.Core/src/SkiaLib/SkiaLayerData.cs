using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Simple representation of a measurement result layer for skia rendering. 
/// </summary>
public class SkiaLayerData : IDisposable
{
    /// <summary>
    /// Current measurement mode.
    /// </summary>
    public MeasurementMode Mode { get; set; }

    /// <summary>
    /// Current layer colour, if there is one.
    /// </summary>
    public string LayerColour { get; set; }

    /// <summary>
    /// Parsed or calculated via layer colour, only used within <see cref="SkiaRenderer.GetLayerColor"/> when rendering.
    /// </summary>
    public SKColor? Colour
    {
        get
        {
            if (!FeatureToggle.ChangeLayerColours)
            {
                return null;
            }

            // The parsed colour is cached, so changing LayerColour afterwards has no effect until
            // Dispose. Empty gives null without caching; with the toggle off, null is returned
            // without touching the cache.
            return _colour ??= string.IsNullOrEmpty(LayerColour) ? null : SKColor.Parse(LayerColour);
        }
    }

    /// <summary>
    /// Result of the measurement if one is found within the MeasurementLayer.
    /// </summary>
    public BravodexResult Result { get; set; } = null;

    /// <summary>
    /// Calculated specific result, typically edited via the <see cref="Core.GarneRio.Controllers.MeasurementController"/>.
    /// </summary>
    public BravodexSpecificResult SpecificResult { get; set; } = null;

    /// <summary>
    /// Points within the measurement layers.
    /// </summary>
    public List<BravodexPoint> Points { get; set; } = new();

    /// <summary>
    /// Paths that connect the BravodexPoints togethter to create a polygon/polyline.
    /// </summary>
    public List<BravodexPath> Paths { get; set; } = new();

    /// <summary>
    /// Whether or not this layer is visible.
    /// </summary>
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// Layer index of the index of the current layer in the source measurement.
    /// </summary>
    public int LayerIndex { get; set; } = -1;

    /// <summary>
    /// Whether or not the measurement result is in progress.
    /// </summary>
    public bool InProgress { get; set; } = false;

    private SKColor? _colour = null;

    public SkiaLayerData()
    {
    }

    public SkiaLayerData(int index, MeasurementResultLayer layer) => Inflate(index, layer);

    /// <summary>
    /// After Dispose, Points and Paths are null, and a later Inflate adds nothing to them.
    /// </summary>
    public void Dispose()
    {
        lock (Lock)
        {
            Result = null;
            SpecificResult = null;
            Points?.Clear();
            Points = null;
            Paths?.Clear();
            Paths = null;
            LayerIndex = -1;
            LayerColour = null;
            _colour = null;
        }
    }

    /// <summary>
    /// This lock is static, so Inflate and Dispose serialise across all instances; property
    /// accessors are not locked.
    /// </summary>
    private static readonly object Lock = new();

    private void Inflate(int index, MeasurementResultLayer resultLayer)
    {
        lock (Lock)
        {
            // The result fields are reset first, so a null layer leaves empty lists and null
            // results. Mode, visibility, progress and colour keep their earlier values in that
            // case.
            Points?.Clear();
            Paths?.Clear();
            Result = null;
            SpecificResult = null;
            LayerIndex = index;
            if (resultLayer == null)
            {
                return;
            }

            InProgress = resultLayer.InProgress;
            IsVisible = resultLayer.Visible;
            Mode = resultLayer.Mode;
            Result = resultLayer.Result;
            SpecificResult = resultLayer.SpecificResult;
            LayerColour = resultLayer.LayerColour;

            if (resultLayer.Result?.Points?.Count() > 0)
            {
                // Point and path items are added to this layer's own lists; the source collections
                // are not kept.
                Points?.AddRange(resultLayer.Result.Points);
            }

            if (resultLayer.Result?.Paths?.Count() > 0)
            {
                Paths?.AddRange(resultLayer.Result.Paths);
            }
        }
    }
}
