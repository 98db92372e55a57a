/*
 * Flags a measurement in any mode whose visible span rises more than 0.05 in height per unit of
 * horizontal distance. It uses the same min-max gradient test as the 3D tip, with a stricter
 * threshold. A match yields one tip item with the SettingOutSlope action and detail level 1. Its
 * display rule ignores the user's statistics and looks at the measurement itself: the measurement
 * must be in Target mode, and none of its converted warnings may pass the coach's user-rejection
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Utilities;
using BravaFen;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackHeuristics
{
    public class Warn_Setting_Out_SlopeFeedbackHeuristic : IFeedbackHeuristic
    {
        public FeedbackType FeedbackType => FeedbackType.Warn_Setting_Out_Slope;
        public FeedbackLevel FeedbackLevel => FeedbackLevel.Tip;

        /// <summary>
        /// Example: a horizontal span of 10 with a rise of 0.6 gives 0.06 and is flagged, while a
        /// rise of 0.4 gives 0.04 and is not.
        /// </summary>
        private readonly float _gradientThreshold = 0.05F;

        public Predicate<MeasurementResult> Predicate => result =>
        {
            if (result?.Result?.Points?.Any() != true)
                return false;

            var (minPoint, maxPoint) = result.GetVisibleMinMax();
            var rise = maxPoint - minPoint;
            double radius = Math.Sqrt(Math.Pow(rise.X, 2) + Math.Pow(rise.Y, 2));
            
            if(radius == 0)
                return false;
            
            var gradient = rise.Z / radius;
            return gradient > _gradientThreshold;
        };

        public List<IFeedbackItem> GetFeedbackItems(FeedbackContext feedbackContext, MeasurementResult measurementResult)
        {
            var result = new List<IFeedbackItem>();

            if (measurementResult != null && Predicate(measurementResult))
            {
                result.Add(new HeuristicFeedbackItem(
                    feedbackContext,
                    FeedbackType.Warn_Setting_Out_Slope,
                    FeedbackLevel.Tip,
                    FeedbackPeriod.WholeMeasurement,
                    FeedbackAction.SettingOutSlope, 
                    measurementResult.Id,
                    null, // PointId
                    1, // FeedbackLevelDetail
                    true, // Show title in banner
                    true, // autoExpand
                    true, // CollapseBannerOnInteraction
                    // What situation is this tip shown in
                    _ =>
                    {
                        // The lambda captures measurementResult and feedbackContext, so the
                        // warnings and the mode are read each time the rule runs, not when the
                        // item is built. The flag is true when no converted warning passes
                        // CoachUtilities.PredicateRemoveUserRejectedTipsForTargetMode.
                        bool hasNonRejectedTip = measurementResult.Warnings.Select(x => x.ToFeedbackItem(feedbackContext, measurementResult.Id)).Count(CoachUtilities.PredicateRemoveUserRejectedTipsForTargetMode) == 0;
                        return hasNonRejectedTip && measurementResult.Mode == MeasurementMode.Target;
                    }
                ));
            }

            return result;
        }
    }
}
