/*
 * Help destinations for measurement, with None as the default value.
 */
namespace SolsaVel.Core.ViewModels.Measurement;

public enum MeasurementHelpResult
{
    None,
    Paths,
    ScreenGuide,
    Support,
    HelpCenter,
    UserGuide,
    Tutorial,

    LearnBasics,
}
