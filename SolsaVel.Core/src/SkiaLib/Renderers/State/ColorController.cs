using System;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

/// <summary>
/// Colours paths and points: the layer or primary colour (one colour per path while editing
/// paths), special colours for tagged, ignored, last and warning points, and fading for what is
/// not selected or not the layer in progress. While SelectionActive the selected items are being
/// drawn, so nothing fades.
/// </summary>
public class ColorController(ISelectionController selectionController, Func<SkiaTheme> getTheme, Func<EditMode> getEditMode, Func<bool> getNewLayerMode) : IColorController
{
    private SkiaTheme _theme;
    private SkiaLayerData _layer;

    public bool SelectionActive { get; set; }

    private SkiaTheme Theme => _theme ??= getTheme?.Invoke();

    public void PrerenderSetup() => _theme = getTheme?.Invoke();

    public void ApplyAlphaStates(ref SKColor color, SkiaLayerData layer)
    {
        if (!SelectionActive && selectionController?.HasSelection == true && Theme?.DimUnselectedLayers == true && selectionController.SelectedLayer != layer?.LayerIndex)
            color = color.AlphaColorForOtherLayerSelectedUI(true);
        if (getNewLayerMode?.Invoke() == true)
            color = color.AlphaColorForInProgressLayer(layer?.InProgress ?? false);
    }

    public void ApplyMultiPathColour(ref SKColor lineColor, BravodexPath path)
    {
        var colors = Theme?.MultiPathColors;
        var index = _layer?.Paths?.IndexOf(path) ?? -1;
        if (getEditMode?.Invoke() != EditMode.Paths || colors == null || colors.Length == 0 || index < 0) return;
        lineColor = colors[index % colors.Length];
    }

    public SKColor GetColor(BravodexPath path, SkiaLayerData layer)
    {
        _layer = layer;
        var color = layer?.Colour ?? Theme.PrimaryColor;
        ApplyMultiPathColour(ref color, path);
        if (!SelectionActive && selectionController?.HasSelection == true && selectionController.GetSelectedPath() != path)
            color = color.AlphaColorForSelectedUI(true);
        ApplyAlphaStates(ref color, layer);
        return color;
    }

    public SKColor GetColor(BravodexPoint point, BravodexPath path, SkiaLayerData layer, bool asIgnorePoint = false)
    {
        SKColor color;
        if (point?.UserTag != null) color = Theme.LabelColor;
        else if (asIgnorePoint || point.IsIgnorePoint()) color = Theme.IgnoreColor;
        else if (Theme.HighlightWarnings && point?.HasWarnings == true) color = Theme.WarningColor;
        else if (Theme.HighlightLastPoints && point != null && point.ID == layer?.Result?.FinishPoint?.ID) color = Theme.LastPointColor;
        else return GetColor(path, layer);
        ApplyAlphaStates(ref color, layer);
        return color;
    }
}
