/*
 * Abstract base for Skia renderers that turns a measurement into per-layer drawing data and keeps
 * selection, edit-mode, warning and viewport state for subclasses, which supply DoRender and
 * DoDrawingDataChanged. OnDrawingDataChanged rebuilds Layers and VisibleLayers and then hands off
 * to DoDrawingDataChanged. Render records the canvas matrix, its inverse and an inset clip region,
 * scales the theme, and delegates drawing to DoRender. A static PointsLock serialises rebuilding,
 * warnings, rendering and disposal across every renderer instance. Once disposed, Render and
 * OnDrawingDataChanged return early.
 */
#nullable enable

using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;
using BravaFen;
using MvvmCross;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib;

public abstract class
    SkiaRenderer : ISkiaRenderer, ISkiaCoachableRenderer, ISkiaEditableRenderer, ISkiaSelectableRenderer
{
    public bool IsExporting { get; set; }= false;

    public bool ClearOnRender { get; set; } = true;

    public EditMode CurrentEditMode { get; set; } = EditMode.None;

    /// <summary>
    /// Edit and selection indices use -1 for "none"; HasSelection treats any non-negative index as
    /// a selection.
    /// </summary>
    public virtual int EditStartPoint { get; set; } = -1;

    public virtual int EditStartLayer { get; set; } = -1;

    public virtual int SelectedPoint { get; set; }= -1;

    public virtual int SelectedEdge { get; set; }= -1;

    public virtual int SelectedPath { get; set; }= -1;

    /// <summary>
    /// Selection kinds are off in this base class; subclasses override these to enable them.
    /// </summary>
    protected virtual bool PointSelectionEnabled { get => false; }

    protected virtual bool EdgeSelectionEnabled { get => false; }

    protected virtual bool PathSelectionEnabled { get => false; }

    public virtual bool HasSelection
    {
        get => SelectedPoint >= 0 || SelectedEdge >= 0 || SelectedPath>= 0;
    }

    public bool BlockEdgeSelection { get; set; }

    public bool BlockAllSelection { get; set; }

    /// <summary>
    /// Index into Layers, where 0 is the whole measurement and n+1 is its sublayer n.
    /// </summary>
    public virtual int SelectedLayer { get; set; }

    public virtual BravodexEdge SelectedBravodexEdge { get; set; }

    public string? FileName { get; set; }

    public bool MeasurementInProgress { get; set; } = false;
    public bool ShowEdgeSideLabels { get; set; }
    public bool NewLayerMode { get; set; }


    /// <summary>
    /// When set, Render scales the theme by this value instead of the scale it is given.
    /// </summary>
    public float? OriginalScale { get; set; }
    
    protected List<IFeedbackItem>? Warnings { get; set; } = [];
    
    protected IFeedbackItem? SelectedConsolidatedWarning { get; set; }
    
    protected bool AnyErrors { get; set; }
    
    protected bool AnyWarnings { get; set; }
    
    /// <summary>
    /// Stored on the theme rather than on the renderer.
    /// </summary>
    public bool ShouldShowWarnings { get => Theme.HighlightWarnings; set => Theme.HighlightWarnings = value; }
    
    public virtual BravodexPoint? PendingIgnorePoint { get; set; }

    public bool IsDrawingVisible { get; set; }

    public bool AllLayersHidden { get; set; }

    /// <summary>
    /// OnImageInfoSet runs only when the previous value was empty, so the first real size triggers
    /// a redraw and later size changes do not.
    /// </summary>
    public SKImageInfo ImageInfo
    {
        get => _imageInfo;
        set
        {
            var wasEmpty = _imageInfo.IsEmpty;
            _imageInfo = value;
            if (wasEmpty) OnImageInfoSet();
        }
    }

    /// <summary>
    /// Static, so one renderer rendering blocks data changes on any other renderer.
    /// </summary>
    protected static object PointsLock = new object();

    protected bool _isDisposed = false;

    protected float _currentScale = 1f;

    protected SKRect _deviceClipRect;

    protected SKRect _localClipRect;

    private SKImageInfo _imageInfo;

    private SolsaVel.Core.Services.IExportBitmapHandler? _exportBitmapHandler;

    /// <summary>
    /// Resolved lazily from the IoC container on first use; stays null and is retried if no
    /// provider exists.
    /// </summary>
    protected SolsaVel.Core.Services.IExportBitmapHandler? ExportBitmapHandler => _exportBitmapHandler ??= Mvx.IoCProvider?.Resolve<SolsaVel.Core.Services.IExportBitmapHandler>();

    protected List<SkiaLayerData> Layers { get; private set; } = [];

    protected List<SkiaLayerData> VisibleLayers { get; private set; } = [];

    public SkiaTheme Theme { get; private set; }

    protected SKMatrix CanvasMatrix { get; private set; }
    protected SKMatrix InverseMatrix { get; private set; }
    /// <summary>
    /// Taken from layer 0, the layer built from the whole measurement.
    /// </summary>
    protected ProjectionModeEnum? ProjectionMode => Layers?.FirstOrDefault()?.Result?.ProjectionMode;

    protected SkiaRenderer()
    {
        Theme = new AppSkiaTheme();
        Theme.PrepareDensityScale(false);
    }

    protected SkiaRenderer(SkiaTheme theme)
    {
        Theme = theme;
        Theme.PrepareDensityScale(false);
    }

    ~SkiaRenderer()
    {
        Dispose();
    }

    /// <summary>
    /// Disposes the theme and every layer and drops the collections; the flag is set last, inside
    /// the lock, so an in-flight render finishes first.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed) return;
        lock (PointsLock)
        {
            Theme?.Dispose();
            Theme = null;

            foreach (var layer in Layers)
            {
                layer.Dispose();
            }
            Layers.Clear();
            Layers = null;
            VisibleLayers?.Clear();
            VisibleLayers = null;
            Warnings?.Clear();
            Warnings = null;
            SelectedConsolidatedWarning = null;

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Both theme rebuilds run before Invalidate so the redraw uses the new colours and font sizes.
    /// </summary>
    public void RebuildTheming()
    {
        Theme?.OnDarkModeChanged();
        Theme?.OnFontSizesChanged();
        Invalidate();
    }

    public virtual void OnDrawingDataChanged(SkiaDrawingEventArgs e)
    {
        // Checked again inside the lock because another thread may dispose while this one waits
        // for it.
        if (_isDisposed || e == null) return;
        lock (PointsLock)
        {
            if (_isDisposed) return;
            FileName = e.FileName;
            foreach (var layer in Layers)
            {
                layer.Dispose();
            }
            Layers.Clear();

            // Layer 0 wraps the measurement itself and sublayers follow at i+1; a measurement with
            // two sublayers yields three entries.
            Layers.Add(new SkiaLayerData(0, e.Measurement));
            if (e.Measurement?.Layers != null)
            {
                for (var i = 0; i < e.Measurement?.Layers?.Count; i++)
                {
                    Layers.Add(new SkiaLayerData(i + 1, e.Measurement.Layers[i]));
                }
            }
            VisibleLayers?.Clear();
            // Filtered only after Layers is complete, because LayerIsVisible indexes Layers
            // directly.
            VisibleLayers = Layers?.Where(x => LayerIsVisible(x.LayerIndex)).ToList();

            if (NewLayerMode && (Layers?.Any() ?? false))
            {
                SelectedLayer = Layers.Count - 1; //in new layer mode nothing is yet selected, so just grab the last layer index
            }

            DoDrawingDataChanged();
        }
    }

    /// <summary>
    /// Items are copied into the renderer's own list, so later changes to the caller's list are not
    /// seen.
    /// </summary>
    public void SetWarnings(List<IFeedbackItem>? warnings, IFeedbackItem? current)
    {
        lock (PointsLock)
        {
            Warnings?.Clear();
            if (warnings?.Count > 0) Warnings?.AddRange(warnings);
            SelectedConsolidatedWarning = current;
            // Summary items are left out, so a list holding only summaries sets neither flag.
            AnyErrors = Warnings?.Any(x => x.FeedbackLevel == FeedbackLevel.Error && x.FeedbackType != FeedbackType.Summary) ?? false;
            AnyWarnings = Warnings?.Any(x => x.FeedbackLevel == FeedbackLevel.Warning && x.FeedbackType != FeedbackType.Summary) ?? false;
        }
    }


    public virtual void Invalidate()
    {
        DoDrawingDataChanged();
    }

    public virtual void OnImageInfoSet()
    {
        Invalidate();
    }

    /// <summary>
    /// In None, CrossSection, Fullscreen and Background modes every layer is in focus; in other
    /// modes only SelectedLayer is. The layer's own IsVisible must also hold. The index must be
    /// valid for Layers.
    /// </summary>
    protected bool LayerIsVisible(int index)
    {
        var layerIsInFocus = CurrentEditMode == EditMode.None ||
                             (CurrentEditMode == EditMode.CrossSection || CurrentEditMode == EditMode.Fullscreen || CurrentEditMode == EditMode.Background || SelectedLayer == index);
        return layerIsInFocus && Layers[index].IsVisible;
    }

    protected virtual void DoDrawingDataChanged()
    {
    }

    public virtual void OnDrawingTapped(SKPoint canvasPoint)
    {
    }

    protected SkiaLayerData? GetLayer(int layer)
    {
        if (layer >= 0 && layer < Layers.Count) return Layers[layer];
        return null;
    }

    protected SkiaLayerData? GetSelectedLayer() => GetLayer(SelectedLayer);

    /// <summary>
    /// If the layer's Points is null, the lifted comparison with null is false and null is
    /// returned.
    /// </summary>
    protected BravodexPoint? GetSelectedPoint()
    {
        if (SelectedLayer >= 0 && SelectedLayer < Layers.Count &&
            SelectedPoint >= 0 && SelectedPoint < Layers[SelectedLayer]?.Points?.Count)
        {
            return Layers[SelectedLayer].Points[SelectedPoint];
        }

        return null;
    }

    /// <summary>
    /// Point takes priority over edge, and edge over path; a point without a UserTag falls back to
    /// the generic title.
    /// </summary>
    public virtual string GetSelectedTitle()
    {
        if (SelectedPoint >= 0) return GetSelectedPoint()?.UserTag ?? Localisation.Measurement_Selected_Point_Title;
        if (SelectedEdge >= 0) return Localisation.Measurement_Selected_Edge_Title;
        if (SelectedPath >= 0) return Localisation.Measurement_Selected_Path_Title;
        return string.Empty;
    }

    /// <summary>
    /// Returns four lines (X, Y, Z and angle), with the fourth entry null when the point has no
    /// angle; returns null when no point is selected.
    /// </summary>
    public virtual string[]? GetSelectedData()
    {
        var point = GetSelectedPoint();
        if (point != null)
        {
            return new[]
            {
                string.Format(Localisation.Measurement_Selected_Point_X_Format, point.XYZ[0].GetLengthText()),
                string.Format(Localisation.Measurement_Selected_Point_Y_Format, point.XYZ[1].GetLengthText()),
                string.Format(Localisation.Measurement_Selected_Point_Z_Format, point.XYZ[2].GetLengthText()),
                point.Angle.HasValue? 
                    string.Format(Localisation.Measurement_Selected_Point_Angle_Format, point.Angle.Value.GetAngleText())
                    : null
            };
        }

        return null;
    }

    public virtual void IncrementSelectedPath(bool forward) { }

    public virtual void IncrementSelectedEdge(bool forward) { }

    public virtual void IncrementSelectedPoint(bool forward) { }

    /// <summary>
    /// If the matrix cannot be inverted, InverseMatrix keeps its previous value.
    /// </summary>
    private void SetCanvasMatrices(SKMatrix totalCanvasMatrix)
    {
        this.CanvasMatrix = totalCanvasMatrix;
        if (this.CanvasMatrix.TryInvert(out var tempInverseMatrix)) this.InverseMatrix = tempInverseMatrix;
    }

    protected abstract void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center,
        float scale);

    public virtual void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        if (_isDisposed) return;
        try
        {
            lock (PointsLock)
            {
                // Reset before DoRender, which may set it back to true.
                this.IsDrawingVisible = false;
                this._currentScale = scale; //sometimes we need to save and recreate the scale later when we rebuild the theme
                this.SetCanvasMatrices(canvas.TotalMatrix);
                if (this.ClearOnRender)
                {
                    if(Theme.BackgroundColor != null) canvas.Clear(Theme.BackgroundColor.Value);
                    else canvas.Clear();
                }

                _deviceClipRect = canvas.DeviceClipBounds;
                // Shrinks the clip by one sixteenth of its size on each side; a 1600x800 clip
                // becomes 1400x700, inset 100 horizontally and 50 vertically.
                _deviceClipRect.Inflate(new SKSize(-_deviceClipRect.Width / 16f , -_deviceClipRect.Height / 16f));
                // Maps the inset device rectangle into canvas-local coordinates for the Fast* clip
                // tests.
                _localClipRect = InverseMatrix.MapRect(_deviceClipRect);

                Theme.Scale(OriginalScale ?? scale);
                DoRender(canvas, angleInRadians, center, scale);
                // Having no visible layers, including having no layers at all, also counts as
                // visible. AllLayersHidden, however, needs at least one layer.
                IsDrawingVisible = IsDrawingVisible || (Layers?.Count(x => x.IsVisible) == 0);
                AllLayersHidden = Layers?.Count > 0 && Layers?.Count(x => x.IsVisible) == 0;
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Warn(GetType().Name, $"Failed to render measurement. Error: {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }
    }

    protected bool FastPointInsideLocalClipRegion(float x, float y) =>
        SkiaLibUtils.FastPointInsideLocalClipRegion(this._localClipRect, x, y);

    /// <summary>
    /// The Vector2 overloads negate Y, so their points use a Y axis opposite to the local canvas.
    /// </summary>
    protected bool FastPointInsideLocalClipRegion(Vector2 p) => FastPointInsideLocalClipRegion(p.X, -p.Y);

    protected bool FastEdgeIntersectWithLocalClipRegion(Vector2 p1, Vector2 p2) =>
        FastEdgeIntersectWithLocalClipRegion(p1.X, -p1.Y, p2.X, -p2.Y);


    protected bool FastEdgeIntersectWithLocalClipRegion(float p1x, float p1y, float p2x, float p2y) =>
        SkiaLibUtils.FastEdgeIntersectWithLocalClipRegion(_localClipRect, p1x, p1y, p2x, p2y);
}
