/*
 * Settable container grouping a banner flag, a list of feedback items, one priority item and an
 * action; it holds no logic.
 */
using System.Collections.Generic;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;

namespace SolsaVel.Core.Services.Models.Coach
{
    public class FeedbackSummary
    {
        public bool ShouldShowBanner { get; set; }
        public List<IFeedbackItem> FeedbackItems { get; set; }
        public IFeedbackItem PriorityFeedbackItem { get; set; }
        public FeedbackAction FeedbackAction { get; set; }
    }
}
