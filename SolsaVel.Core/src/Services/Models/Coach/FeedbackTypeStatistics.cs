/*
 * Per-type usage record that is read-only after construction: how often the feedback was
 * displayed, whether its feature was accessed, and whether it was dismissed. The feedback items'
 * ShouldBeShown rules read the last two flags.
 */
using System;

namespace SolsaVel.Core.Services.Models.Coach
{
    public class FeedbackTypeStatistics
    {
        public FeedbackType FeedbackType { get; private set; }
        public Int32 DisplayCount { get; private set; }
        public Boolean FeatureAccessed { get; private set; }
        public Boolean Dismissed { get; private set; }
        
        public FeedbackTypeStatistics(FeedbackType feedbackType, Int32 displayCount, Boolean featureAccessed, Boolean dismissed)
        {
            FeedbackType = feedbackType;
            DisplayCount = displayCount;
            FeatureAccessed = featureAccessed;
            Dismissed = dismissed;
        }
    }
}
