using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Turns a measurement's warnings and the coach heuristics into feedback items, then filters
    /// them by the user's tip choices, merges repeats and picks the one to feature.
    /// </summary>
    public class CoachService : ICoachService
    {
        public List<IFeedbackItem> GetAllFeedbackItems(FeedbackContext feedbackContext, MeasurementResult measurementResult)
        {
            var items = new List<IFeedbackItem>();
            if (measurementResult == null)
                return items;

            items.AddRange(measurementResult.Warnings?.Select(x => x.ToFeedbackItem(feedbackContext, measurementResult.Id)).Where(x => x != null) ?? Enumerable.Empty<IFeedbackItem>());
            foreach (var heuristic in CoachUtilities.AllFeedbackItems)
                items.AddRange(heuristic.GetFeedbackItems(feedbackContext, measurementResult));

            if (items.Any())
                items.Add(new SummaryFeedbackItem(feedbackContext, measurementResult.Id, string.Empty));
            return items;
        }

        /// <summary>
        /// Items of another measurement are left out. The featured item is the most severe, then the
        /// most significant, that is not the summary.
        /// </summary>
        public FeedbackSummary GetFeedbackSummary(List<IFeedbackItem> items, FeedbackContext feedbackContext, Guid? measurementId)
        {
            Func<IFeedbackItem, bool> predicate = feedbackContext == FeedbackContext.TargetMode
                ? CoachUtilities.PredicateRemoveUserRejectedTipsForTargetMode
                : CoachUtilities.PredicateRemoveUserRejectedTips;
            var forMeasurement = items?.Where(x => x != null && (measurementId == null || x.MeasurementId == null || x.MeasurementId == measurementId)).ToList();
            var filtered = CoachUtilities.FilterFeedbackItems(forMeasurement, predicate).ConsolidateAndSort();
            var priority = filtered.Where(x => x.FeedbackType != FeedbackType.Summary)
                .OrderByDescending(x => x.FeedbackLevel).ThenByDescending(x => x.FeedbackLevelDetail).FirstOrDefault();

            return new FeedbackSummary
            {
                FeedbackItems = filtered,
                PriorityFeedbackItem = priority,
                ShouldShowBanner = priority != null,
                FeedbackAction = priority?.FeedbackAction ?? FeedbackAction.None
            };
        }

        public void MarkFeatureAccessed(FeedbackType feedbackType) => CoachSettings.SetFeedbackFeatureAccessed(feedbackType, true);

        public void DismissFeedbackType(FeedbackType feedbackType) => CoachSettings.SetFeedbackDismissed(feedbackType, true);

        public void ResetAllFeedback()
        {
            foreach (FeedbackType feedbackType in Enum.GetValues(typeof(FeedbackType)))
            {
                CoachSettings.SetFeedbackDismissed(feedbackType, false);
                CoachSettings.SetFeedbackFeatureAccessed(feedbackType, false);
            }
        }
    }
}
