using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackHeuristics
{
    /// <summary>
    /// Predicate and GetFeedbackItems both receive the MeasurementResult. Only GetFeedbackItems
    /// also gets the FeedbackContext, so any filtering that depends on context must happen there. A
    /// list is returned, so one run can yield several items or none.
    /// </summary>
    public interface IFeedbackHeuristic
    {
        /// <summary>
        /// The type of feedback this heuristic represents - this must be unique.
        /// </summary>
        FeedbackType FeedbackType { get; }
        /// <summary>
        /// Used to sort different feedback types, where 'more important' which types are relative to the items metrics.
        /// @see FeedbackItemScorer
        /// </summary>
        FeedbackLevel FeedbackLevel { get; }

        /// <summary>
        /// Rather than use a big switch statement, this is predicate for when this Heuristic is relevant.
        /// e.g. res => res.Points.Length > 30 && res.Anchors.Count >= 2 && res.Clicks.Count >= 2;
        /// </summary>
        Predicate<MeasurementResult> Predicate { get; }

        /// <summary>
        /// Returns the feedback items to render for the given measurement data by running any heuristics regarding the type
        /// @see HeuristicFactory - this is a shortcut to the static class.
        /// </summary>
        /// <param name="feedbackContext"></param>
        /// <param name="measurementResult"></param>
        /// <returns></returns>
        List<IFeedbackItem> GetFeedbackItems(FeedbackContext feedbackContext, MeasurementResult measurementResult);
    }
}
