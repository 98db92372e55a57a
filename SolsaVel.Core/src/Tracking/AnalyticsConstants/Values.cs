/*
 * Adds the Values nested class to the partial AnalyticsConstants class: static readonly strings
 * such as the square-up levels High, Medium, Low and Off, menu help sections, view names and
 * screen names. Several share text with other classes: MenuHelpLayerValue and
 * UserEvents.LayerEvent both hold Layer, and MenuHelpViewValue shares View with
 * Properties.ViewProperty.
 */
namespace SolsaVel.Core;

public static partial class AnalyticsConstants {

public static class Values
{
    public static readonly string DoubleTapValue = "Double Tap";
    public static readonly string GradientViewValue = "Gradient";
    public static readonly string MenuHelpEditValue = "Edit";
    public static readonly string MenuHelpFileValue = "File";
    public static readonly string MenuHelpLayerValue = "Layer";
    public static readonly string MenuHelpLayerCalculatorValue = "Layer Calculator";
    public static readonly string MenuHelpInterpZValue = "Interp Z";
    public static readonly string MenuHelpViewValue = "View";
    /// <summary>
    /// The text is the abbreviation N/A, with a slash.
    /// </summary>
    public static readonly string NotApplicableValue = "N/A";
    public static readonly string PlanViewValue = "Plan";
    public static readonly string RotateValue = "Rotate";
    public static readonly string SquareUpHighValue = "High";
    public static readonly string SquareUpLowValue = "Low";
    public static readonly string SquareUpMediumValue = "Medium";
    public static readonly string SquareUpOffValue = "Off";
    public static readonly string MultipleValue = "Multiple";
    public static readonly string UnknownValue = "Unknown";
    public static readonly string SaveScreenValue = "Save Screen";
    public static readonly string FoldersScreenValue = "Folders Screen";
    public static readonly string LayersPanel = "Layers Panel";

    public static readonly string AreaCalculator = "Area Calculator";
    public static readonly string Arrow = "Arrow";
    public static readonly string Drag = "Drag";

    /// <summary>
    /// Unlike the rest, these two are written as one joined word with no space.
    /// </summary>
    public static readonly string SubtractedLayers = "SubtractedLayers";
    public static readonly string AddedLayers = "AddedLayers";

}
}
