using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.Services.Interfaces
{
    public interface ICoachService
    {
        /// <summary>
        /// Returns every item for the context. GetFeedbackSummary then reduces such a list, so pass
        /// both calls the same context.
        /// </summary>
        List<IFeedbackItem> GetAllFeedbackItems(FeedbackContext feedbackContext, MeasurementResult measurementResult);

        /// <summary>
        /// measurementId is nullable, so a summary can be built without tying it to one
        /// measurement.
        /// </summary>
        FeedbackSummary GetFeedbackSummary(List<IFeedbackItem> items, FeedbackContext feedbackContext, Guid? measurementId);

        /// <summary>
        /// MarkFeatureAccessed and DismissFeedbackType record user actions per FeedbackType.
        /// ResetAllFeedback takes no type and applies to all of them.
        /// </summary>
        void MarkFeatureAccessed(FeedbackType feedbackType);

        void DismissFeedbackType(FeedbackType feedbackType);

        void ResetAllFeedback();
    }

    // Generates and provides Feedback via a pipeline:
    // Heuristics -> FeedbackItems -> Collation (into FeedbackSummaryStateMachine -> CoachableViewModel)

    // Heuristic examples:
    // - A heuristic may test a value (jerkyness, etc) or statistic (quality, etc) for being above some threshold
    // - A heuristic may be a test for set non-conformity (end point close to start, etc)

    // IFeedbackItems created by Heuristics are supersets of data that can be ranked then filtered down to CoachableViewModel suggestions

    // FeedbackItem sorting -> generate CoachableViewModel suggestions(collation):
    // FeedbackItems have a lot of extra data attached that allows them to be filtered and sorted.
    // ↓
    // CoachableViewModel filters and collates into small number of feedback suggestions and displays
    // The FeedbackSummaryStateMachine monitors MeasurementResult as it changes with time through a measurement process
    // and calls on CoachService to generate feedback suggestions after each change, and displays them in order of preference
}
