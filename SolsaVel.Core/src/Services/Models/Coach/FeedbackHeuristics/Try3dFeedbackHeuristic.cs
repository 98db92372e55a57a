/*
 * Flags a measurement in multi-path, trace, 2D-draw or 3D-draw mode whose visible span climbs more
 * than 0.01 in height per unit of horizontal distance. Predicate does the test. GetFeedbackItems
 * wraps a match into a single tip item and returns an empty list otherwise. The tip carries a
 * display rule that takes the user's FeedbackTypeStatistics for this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;

namespace SolsaVel.Core.Services.Models.Coach.FeedbackHeuristics
{
    // ReSharper disable once InconsistentNaming
    public class Try3dFeedbackHeuristic :IFeedbackHeuristic
    {
        public FeedbackType FeedbackType => FeedbackType.Try3d;
        public FeedbackLevel FeedbackLevel => FeedbackLevel.Tip;

        private readonly float _gradientThreshold = 0.01F;

        public Predicate<MeasurementResult> Predicate => result =>
        {
            // Any other mode, including Target, never gets this tip.
            if (result.Mode != MeasurementMode.MultiPath && result.Mode != MeasurementMode.Trace && result.Mode != MeasurementMode.Draw2D && result.Mode != MeasurementMode.Draw3D)
                return false;

            if (result?.Result?.Points?.Any() != true)
                return false;

            // rise is the vector from the visible minimum point to the maximum point, and radius
            // is its length in the X-Y plane. For example, rise (3, 4, 0.1) gives radius 5 and
            // gradient 0.02, which passes the 0.01 threshold.
            var (minPoint, maxPoint) = result.GetVisibleMinMax();
            var rise = maxPoint - minPoint;
            double radius = Math.Sqrt(Math.Pow(rise.X, 2) + Math.Pow(rise.Y, 2));
            
            // A span with no horizontal extent has no gradient to compute, so it is rejected
            // instead of being divided by zero.
            if(radius == 0)
                return false;
            
            var gradient = rise.Z / radius;
            // Only an upward Z difference can pass, since a negative rise.Z gives a negative
            // gradient.
            return gradient > _gradientThreshold;
        };

        public List<IFeedbackItem> GetFeedbackItems(FeedbackContext feedbackContext, MeasurementResult measurementResult)
        {
            var result = new List<IFeedbackItem>();

            if (measurementResult != null && Predicate(measurementResult))
            {
                result.Add(new HeuristicFeedbackItem(
                    feedbackContext,
                    FeedbackType.Try3d,
                    FeedbackLevel.Tip,
                    FeedbackPeriod.WholeMeasurement,
                    FeedbackAction.Try3d, 
                    measurementResult.Id,
                    null, // PointId
                    3, // FeedbackLevelDetail
                    true, // Show title in banner
                    true, // autoExpand
                    true, // CollapseBannerOnInteraction
                     // What situation is this tip shown in
                        statistics =>
                        {
                            // The tip is shown only while the user has neither dismissed it nor
                            // accessed the feature.
                            return !statistics.Dismissed
                                   && !statistics.FeatureAccessed;
                        }));
            }

            return result;
        }
    }
}
