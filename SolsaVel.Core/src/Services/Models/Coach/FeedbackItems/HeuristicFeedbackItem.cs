/*
 * Plain feedback item whose every value comes from the constructor. The slope and 3D heuristics
 * use it to report a match on a whole measurement. Context and action are fixed once the item is
 * built, and step is always null.
 */
using System;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackItems
{
    public class HeuristicFeedbackItem : IFeedbackItem
    {
        public FeedbackType FeedbackType { get; private set; }
        public FeedbackLevel FeedbackLevel { get; private set; }
        public FeedbackPeriod FeedbackPeriod { get; private set; }
        public FeedbackAction FeedbackAction { get;  }

        public FeedbackContext FeedbackContext { get; }
        public int? Step => null;

        public Guid? MeasurementId { get;  private set; }
        public int? PointId { get;  private set; }
        
        public Int32 FeedbackLevelDetail { get; private set; }

        /// <summary>
        /// The constructor does not set the summary, so it stays null until a caller assigns it.
        /// </summary>
        public String SummaryString { get; set; }
        public Boolean ShowTitleInOverview { get; private set; }
        public Boolean AutoExpand { get; private set; }
        public Boolean CollapseBannerOnInteraction { get; private set; }

        /// <summary>
        /// This rule is called with the user's statistics for this feedback type to decide whether
        /// to display the item. It is stored exactly as passed, so a null argument leaves it null.
        /// </summary>
        public Predicate<FeedbackTypeStatistics> ShouldBeShown { get; private set; }

        /// <summary>
        /// The three trailing booleans run showTitleInOverview, autoExpand,
        /// collapseBannerOnInteraction, in that order. Swapping two of them at a call site still
        /// compiles.
        /// </summary>
        public HeuristicFeedbackItem(FeedbackContext feedbackContext, FeedbackType feedbackType, FeedbackLevel feedbackLevel, FeedbackPeriod feedbackPeriod, FeedbackAction feedbackAction, Guid? measurementId, int? pointId, Int32 feedbackLevelDetail, Boolean showTitleInOverview, Boolean autoExpand, Boolean collapseBannerOnInteraction, Predicate<FeedbackTypeStatistics> shouldBeShown)
        {
            this.FeedbackContext = feedbackContext;
            this.FeedbackType = feedbackType;
            this.FeedbackLevel = feedbackLevel;
            this.FeedbackPeriod = feedbackPeriod;
            this.FeedbackAction = feedbackAction;
            this.MeasurementId = measurementId;
            this.PointId = pointId;
            FeedbackLevelDetail = feedbackLevelDetail;
            ShowTitleInOverview = showTitleInOverview;
            AutoExpand = autoExpand;
            ShouldBeShown = shouldBeShown;
            CollapseBannerOnInteraction = collapseBannerOnInteraction;
        }
    }
}
