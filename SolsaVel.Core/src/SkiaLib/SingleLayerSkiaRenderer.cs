using System.Linq;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Renders the measurement skia assets/point/lines or any other item that is from a single measurement result layer. Eg. Area, Linwork, Spot Height, Cut & Fill or Staircases.
/// </summary>
public abstract class SingleLayerSkiaRenderer : SkiaRenderer
{
    public SingleLayerSkiaRenderer()
    {
    }
    
    public SingleLayerSkiaRenderer(SkiaTheme theme) : base(theme)
    {
    }

    /// <summary>
    /// All three read only the first layer and are null when there are no layers.
    /// </summary>
    public MeasurementMode? Mode => Layers?.FirstOrDefault()?.Mode;
    public BravodexResult Result => Layers?.FirstOrDefault()?.Result;
    public BravodexSpecificResult SpecificResult => Layers?.FirstOrDefault()?.SpecificResult;
}
