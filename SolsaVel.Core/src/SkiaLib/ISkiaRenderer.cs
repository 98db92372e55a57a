/*
 * Base contract for canvas renderers. It extends the SkiaScene scene renderer with a theme, image
 * info, visibility flags, export and measurement flags, and a clear-on-render switch. It also has
 * calls to take new drawing data, invalidate and rebuild theming, and it is disposable.
 */
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaScene;
using SkiaSharp;
using System;

namespace SolsaVel.Core.SkiaLib;

public interface ISkiaRenderer : ISKSceneRenderer, IDisposable
{
    public SkiaTheme Theme { get; }
    public SKImageInfo ImageInfo { get; set; }
    
    public bool IsDrawingVisible { get; }
    public bool AllLayersHidden { get; }
    
    /// <summary>
    /// Nullable, so "no scale stored" is kept apart from every real scale value.
    /// </summary>
    public float? OriginalScale { get; set; }
    public bool IsExporting { get; set; }
    public bool MeasurementInProgress { get; set; }
    
    public bool ClearOnRender { get; set; }

    public void OnDrawingDataChanged(SkiaDrawingEventArgs e);
    public void Invalidate();
    public void RebuildTheming();
}
