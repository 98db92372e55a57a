/*
 * Toggle options for the measurement view, with None as the default value.
 */
namespace SolsaVel.Core.ViewModels.Measurement.Models;

public enum MeasurementToggleOption
{
    None,
    PlanView,
    BestFit,
    Free3D,

    Gradient,
    AnglesLines,
    AnglesSurfaces,

    CompleteMeasurement,
    OpenMeasurement,
    Circle,
    Arc,
    SideView
}
