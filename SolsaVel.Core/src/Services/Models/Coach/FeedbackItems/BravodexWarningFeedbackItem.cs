/*
 * Adapts a BravaFen.BravodexWarning to the coach's feedback item shape. Type, level and period go
 * through CoachUtilities mappings, while step, point, detail level and summary are copied as they
 * are. Warnings of the ChangePathType kind are forced into the InProgress context, with an action
 * that opens the paths ribbon. Display is unconditional, and the banner never collapses on
 * interaction.
 */
using System;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackItems
{
    public class BravodexWarningFeedbackItem : IFeedbackItem
    {
        public FeedbackType FeedbackType { get; private set; }
        public FeedbackLevel FeedbackLevel { get; private set; }
        public FeedbackPeriod FeedbackPeriod { get; private set; }
        public FeedbackAction FeedbackAction { get; private set; }
        public FeedbackContext FeedbackContext { get; private set; }
        public Guid? MeasurementId { get; private set; }
        public Int32? PointId { get; private set; }
        public Int32? Step { get; private set; }
    
        public Int32 FeedbackLevelDetail { get; private set; }

        public String SummaryString { get; set; }
        /// <summary>
        /// These two flags are true only when the mapped type is ChangePathType and the context is
        /// InProgress. Other warnings show no title in the overview and do not auto-expand.
        /// </summary>
        public Boolean ShowTitleInOverview => FeedbackType == FeedbackType.ChangePathType && FeedbackContext == FeedbackContext.InProgress;
        public Boolean AutoExpand => FeedbackType == FeedbackType.ChangePathType && FeedbackContext == FeedbackContext.InProgress;
        public Boolean CollapseBannerOnInteraction => false;
        public Predicate<FeedbackTypeStatistics> ShouldBeShown => statistics => true;

        public BravodexWarningFeedbackItem(FeedbackContext feedbackContext, Guid? measurementId, BravaFen.BravodexWarning bravodexWarning)
        {
            this.FeedbackContext = feedbackContext;
            this.FeedbackType = CoachUtilities.MapToFeedbackType(bravodexWarning.WarningType);
            this.FeedbackLevel = CoachUtilities.MapToFeedbackLevel(bravodexWarning.Level);
            this.FeedbackPeriod = CoachUtilities.MapToFeedbackPeriod(bravodexWarning.Period);
            MeasurementId = measurementId;
            Step = bravodexWarning.Step;
            PointId = bravodexWarning.PointID;
            
            FeedbackLevelDetail = bravodexWarning.LevelDetail;
            SummaryString = bravodexWarning.SummaryString;

            // This test uses the raw warning type, not the mapped one, and it overrides the
            // caller's context. Other warnings keep FeedbackAction at its enum default.
            if (bravodexWarning.WarningType == BravaFen.BravodexWarning.BravodexWarningType.ChangePathType)
            {
                FeedbackContext = FeedbackContext.InProgress;
                FeedbackAction = FeedbackAction.OpenRibbonToPaths;
            }
        }
    }
}
