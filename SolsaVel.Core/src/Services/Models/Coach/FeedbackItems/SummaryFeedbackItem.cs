/*
 * Feedback item carrying a caller-supplied summary text for a whole measurement, with fixed type
 * Summary, level Tip and detail level 10. It never shows a title, never auto-expands, and stays
 * visible until the user dismisses it.
 */
using System;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackItems
{
    public class SummaryFeedbackItem : IFeedbackItem
    {
        public FeedbackType FeedbackType { get; private set; }
        public FeedbackLevel FeedbackLevel { get; private set; }
        public FeedbackPeriod FeedbackPeriod { get; private set; }
        /// <summary>
        /// Neither the action nor the step is assigned, so they hold the enum default and null.
        /// </summary>
        public FeedbackAction FeedbackAction { get;  }
        public FeedbackContext FeedbackContext { get; private set; }
        public Guid? MeasurementId { get; private set; }
        public Int32? Step { get; }
        public Int32? PointId { get; private set; }

        public Int32 FeedbackLevelDetail { get; private set; }
        public String SummaryString { get; set; }
        public Boolean ShowTitleInOverview => false;
        public Boolean AutoExpand => false;
        public Boolean CollapseBannerOnInteraction => false;
        public Predicate<FeedbackTypeStatistics> ShouldBeShown => statistics => !statistics.Dismissed;

        public SummaryFeedbackItem(FeedbackContext feedbackContext, Guid? measurementId, String summaryString)
        {
            this.FeedbackContext = feedbackContext;
            this.FeedbackType = FeedbackType.Summary;
            this.FeedbackLevel = FeedbackLevel.Tip;
            FeedbackPeriod = Services.Models.Coach.FeedbackPeriod.WholeMeasurement;
            MeasurementId = measurementId;
            PointId = null;
            FeedbackLevelDetail = 10;
            SummaryString = summaryString;
        }
    }
}
