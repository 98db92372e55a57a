/*
 * Builds a square grid around the data bounds whenever data changes, and draws it behind the paths
 * only when the grid is in ground mode. OnDataUpdated recomputes line endpoints in world
 * coordinates and stores them in the line lists. Render projects those endpoints through the
 * camera on every frame, so nothing appears until OnDataUpdated has filled the lists. Render also
 * lowers the alpha of the theme's shared grid paint while drawing and puts the original colour
 * back afterwards.
 */
using System.Numerics;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class GridDecoration : RendererDecoration
{
    private readonly Func<bool> _scaledGridSupport;
    
    private readonly List<(Vector2 start, Vector2 end)> HoriztonalLines;
    private readonly List<(Vector2 start, Vector2 end)> VerticalLines;
    private readonly List<(Vector2 start, Vector2 end)> DiagonalLines;
    
    public GridDecoration(Func<bool> scaledGridSupport = null)
    {
        this._scaledGridSupport = scaledGridSupport;
        
        this.HoriztonalLines = new List<(Vector2 start, Vector2 end)>();
        this.VerticalLines = new List<(Vector2, Vector2)>();
        this.DiagonalLines = new List<(Vector2, Vector2)>();
    }
    
    public override DetailLayer RenderAt => DetailLayer.Behind;

    public override void Dispose()
    {
        this.HoriztonalLines?.Clear();
        this.VerticalLines?.Clear();
        
        base.Dispose();
    }

    public override void OnDataUpdated(BoxF bounds)
    {
        base.OnDataUpdated(bounds);

        this.HoriztonalLines?.Clear();
        this.VerticalLines?.Clear();
        this.DiagonalLines?.Clear();
        
        // The square side is 10% longer than the larger dimension of the bounds: bounds of 100×40
        // give a side of 110.
        var largestExtent = MathF.Max(bounds.Width, bounds.Height) * 1.1f;
        var center = bounds.Centroid;
        
        var divisions = 6;
        // Six divisions give seven lines per direction, including both edges; a side of 110 spaces
        // them about 18.33 apart.
        var div = largestExtent / divisions;
        
        // Placing left and bottom half a side away from the centroid centres the square on the
        // bounds.
        var left = center.X - (largestExtent / 2);
        var bottom = center.Y - (largestExtent / 2);
        
        for (int i = 0; i < divisions + 1; i++)
        {
            this.VerticalLines?.Add((new Vector2(left + (i * div), bottom), new Vector2(left + (i * div), bottom + largestExtent)));
            this.HoriztonalLines?.Add((new Vector2(left, bottom + (i * div)), new Vector2(left + largestExtent, bottom + (i * div))));
            
            this.DiagonalLines?.Add((new Vector2(left + (i * div), bottom), new Vector2(left + largestExtent, bottom + largestExtent - (i * div))));

            // When i is 0, this line would repeat the corner-to-corner diagonal already added
            // above, so it starts at i = 1.
            if (i > 0)
            {
                this.DiagonalLines?.Add((new Vector2(left, bottom + (i * div)), new Vector2(left + largestExtent - (i * div), bottom + largestExtent)));
            }
        }
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // The settings' grid mode is used only when the callback returns true; if the callback is
        // missing, the mode is Off.
        var gridMode = this._scaledGridSupport?.Invoke() ?? false ? AppDeviceSettings.ScaleGridMode : ScaleGridMode.Off;
        if (camera.ActiveCamera is Camera3D or CameraTransition)
        {
            // Render the grid as we're in 3D - this means the grid should be 'ground' mode
            gridMode = ScaleGridMode.Ground;
        }
            
        
        if (!theme.RenderGrid || gridMode != ScaleGridMode.Ground)
        {
            return;
        }
        
        var initState = theme.GridPaint.Color;
        // Alpha is 48 while a selection exists and 96 otherwise.
        theme.GridPaint.Color = theme.GridPaint.Color.WithAlpha((byte)(this.SelectionController?.HasSelection ?? false ? 48 : 96));
        
        this.RenderLines(canvas, camera, this.HoriztonalLines, theme.GridPaint);
        this.RenderLines(canvas, camera, this.VerticalLines, theme.GridPaint);
        
        // GridPaint belongs to the theme and is shared, so its colour is restored after drawing.
        theme.GridPaint.Color = initState;
    }

    /// <summary>
    /// Projects both endpoints of each world-space segment with ToProjVector2 and draws the
    /// resulting straight line in canvas coordinates.
    /// </summary>
    private void RenderLines(SKCanvas canvas, SkiaCamera camera, List<(Vector2 start, Vector2 end)> lines, SKPaint paint)
    {
        foreach (var (start, end) in lines)
        {
            var transStart = start.ToProjVector2(camera);
            var transEnd = end.ToProjVector2(camera);
                
            canvas.DrawLine(transStart.X, transStart.Y, transEnd.X, transEnd.Y, paint);
        }
    }
}
