/*
 * The period values a feedback item reports through FeedbackPeriod.
 */
namespace SolsaVel.Core.Services.Models.Coach
{
    public enum FeedbackPeriod
    {
        None,
        Launch,
        Landing,
        Flight,
        WholeMeasurement,
        MultipleMeasurements
    }
}
