/*
 * Kinds of tutorial element, such as tooltips and tap-to-continue prompts.
 */
namespace SolsaVel.Core.Services.Models.Tutorial
{
    public enum TutorialElementType
    {
        Tooltip, TapToContinue, Tooltip_NewOnBoarding, ContinueText, MeasurementBar
    }
}
