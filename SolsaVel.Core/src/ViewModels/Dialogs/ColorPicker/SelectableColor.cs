namespace SolsaVel.Core.ViewModels.Dialogs.ColorPicker;

/// <summary>
/// A colour offered by the colour picker as hex text; LightColour is the light-theme variant, if any.
/// Equal values compare equal, so a returned default is recognised.
/// </summary>
public record SelectableColor(string MainColour, string LightColour = null, bool IsTransparent = false)
{
    public static SelectableColor Transparent { get; } = new("#00000000", null, true);
}
