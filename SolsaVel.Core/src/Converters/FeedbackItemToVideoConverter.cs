/*
 * Chooses the instructional video file names for a feedback item, as an array that holds one name,
 * or null when the type has no video. A bool parameter picks between two clip variants for the
 * types that have them: true selects the name without the "_NS" suffix, and false or a missing
 * parameter selects the "_NS" file. Types that have a single clip ignore the parameter.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;

namespace SolsaVel.Core.Converters
{
    public class FeedbackItemToVideoConverter : MvxValueConverter<IFeedbackItem, string[]>
    {
        protected override string[] Convert(IFeedbackItem value, Type targetType, object parameter, CultureInfo culture)
        {
            bool noScale;
            // Any parameter that is not a bool, null included, leaves noScale false, which selects
            // the "_NS" variants.
            if(parameter is bool b)
                noScale = b;
            else
                noScale = false;
            // The value is dereferenced without a null check, so the binding must supply an item.
            switch (value.FeedbackType)
            {
                case FeedbackType.CrashImpact:
                    return new[] { noScale ? "Warn_CrashImpact.mp4" : "Warn_CrashImpact_NS.mp4" };

                case FeedbackType.Time:
                    return new[] { noScale ? "Warn_PauseEvery6To8.mp4" : "Warn_PauseEvery6To8_NS.mp4" };

                case FeedbackType.DitheringHorizontal:
                case FeedbackType.DitheringOther:
                    return new[] { noScale ? "Warn_DitheringHorizontal.mp4" : "Warn_DitheringHorizontal_NS.mp4" };

                case FeedbackType.LowSpeed:
                    return new[] { noScale ? "Warn_LowSpeed.mp4" : "Warn_LowSpeed_NS.mp4" };

                case FeedbackType.ReqSupportTip:
                    return new[] { "Warn_WouldYouLikeSomeHelp.mp4" } ;

                case FeedbackType.ChangePathType:
                    return new[] { "Warn_ChangePathType.mp4" };

                case FeedbackType.Gimbal:
                    return new[] { "Warn_Gimbal.mp4" };

                case FeedbackType.RotationTooFast:
                    return new[] { noScale ? "Warn_RotationTooFast.mp4" : "Warn_RotationTooFast_NS.mp4" };
                    
                case FeedbackType.ExcessPitchRoll:
                    // ExcessPitchRoll and ExcessBodyYaw share one combined clip in both variants.
                    return new[]{noScale ? "Warn_ExcessPitchRollBodyYaw.mp4" : "Warn_ExcessPitchRollBodyYaw_NS.mp4"};
                    
                case FeedbackType.ExcessBodyYaw:
                    return new[]{noScale ? "Warn_ExcessPitchRollBodyYaw.mp4" : "Warn_ExcessPitchRollBodyYaw_NS.mp4"};
                    
                case FeedbackType.UnexpectedMovement:
                    return new[]{"Warn_UnexpectedMovement.mp4"};
                    
                case FeedbackType.UnexpectedRotation:
                    return new[]{"Warn_UnexpectedRotation.mp4"};
                    
                case FeedbackType.StartFinishSamePointAutoJoin:
                    return new[]{"Warn_ReturnToStart.mp4"};
                    
                case FeedbackType.VeryLargeError:
                    return new[] {"Warn_OpenShape.mp4"};

                default:
                    // Types without a video, Summary for example, return null; the visibility
                    // converter relies on this to hide the player.
                    return null;
            }
        }
    }
}
