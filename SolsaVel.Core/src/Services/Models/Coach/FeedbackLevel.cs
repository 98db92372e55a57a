/*
 * Severity levels of coach feedback, from None up to Confirmation.
 */
namespace SolsaVel.Core.Services.Models.Coach
{
    public enum FeedbackLevel
    {
        None,
        Tip,
        Warning,
        Error,
        Confirmation
    }
}
