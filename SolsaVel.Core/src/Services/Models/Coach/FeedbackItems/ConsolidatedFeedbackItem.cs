/*
 * Merges several feedback items into one item that stands for the whole measurement. The
 * constructor rejects a null list with ArgumentNullException and an empty list with
 * ArgumentException. It keeps the list itself as FeedbackItemInstances and derives every other
 * value once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackItems
{
    public class ConsolidatedFeedbackItem : IFeedbackItem
    {
        public FeedbackType FeedbackType { get; private set; }
        public FeedbackLevel FeedbackLevel { get; private set; }
        public FeedbackPeriod FeedbackPeriod { get; private set; }
        public FeedbackAction FeedbackAction { get; }
        public FeedbackContext FeedbackContext { get; private set; }
        /// <summary>
        /// Step, PointId and SummaryString are never assigned here, so they stay null.
        /// </summary>
        public Int32? Step { get; }
        public Guid? MeasurementId { get; private set; }
        public Int32? PointId { get; private set; }

        public Int32 FeedbackLevelDetail { get; private set; }

        public String SummaryString { get; private set; }
        public Boolean ShowTitleInOverview { get; private set; }
        public Boolean AutoExpand { get; private set; }
        public Boolean CollapseBannerOnInteraction { get; private set; }

        public List<IFeedbackItem> FeedbackItemInstances { get; private set; }
        public Predicate<FeedbackTypeStatistics> ShouldBeShown { get; private set; }

        public ConsolidatedFeedbackItem(List<IFeedbackItem> feedbackItemInstances)
        {
            if (feedbackItemInstances == null)
                throw new ArgumentNullException("feedbackItemInstances");
            if (!feedbackItemInstances.Any())
                throw new ArgumentException("ConsolidatedFeedbackItem must be initialized with instances", "feedbackItemInstances");

            // The list is stored by reference. Items added to it later appear in
            // FeedbackItemInstances, but the level, detail and other derived values are not
            // recomputed.
            FeedbackItemInstances = feedbackItemInstances;

            // Context, type, action, flags, predicate and measurement id come from the first
            // instance only. Values in later instances are ignored.
            var firstInstance = feedbackItemInstances.First();

            FeedbackContext = firstInstance.FeedbackContext;
            FeedbackType = firstInstance.FeedbackType;
            FeedbackAction = firstInstance.FeedbackAction;
            // Level and detail take the highest value across all instances; for example, details
            // 1, 3 and 10 give 10. The enum is compared by its underlying value.
            FeedbackLevel = feedbackItemInstances.Max(x => x.FeedbackLevel);
            // Period is fixed to the whole measurement, whatever the instances carry.
            FeedbackPeriod = Services.Models.Coach.FeedbackPeriod.WholeMeasurement;
            FeedbackLevelDetail = feedbackItemInstances.Max(x => x.FeedbackLevelDetail);
            ShowTitleInOverview = firstInstance.ShowTitleInOverview;
            AutoExpand = firstInstance.AutoExpand;
            ShouldBeShown = firstInstance.ShouldBeShown;
            MeasurementId = firstInstance.MeasurementId;
            CollapseBannerOnInteraction = firstInstance.CollapseBannerOnInteraction;
        }
    }
}
