/*
 * Picks the help video file for a BravodexWarning and returns it as a one-element string array. An
 * optional bool parameter chooses between the standard clip and its "_NS" counterpart for warning
 * types that have both. Other types return the same file whatever the parameter is.
 */
using System;
using System.Globalization;
using BravaFen;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Takes the BravodexWarningType and returns the file name of the associated rescue video.
    /// </summary>
    public class BravodexWarningToVideoConverter : MvxValueConverter<BravodexWarning, string[]>
    {
        /// <summary>
        /// Returns a one-element array holding the help-video file name, or null when the warning
        /// type has no video. BravodexWarningToVideoVisibilityConverter relies on that null to hide
        /// the video control.
        /// </summary>
        protected override string[] Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
        {
            bool showControlScheme;
                    
            // parameter is bool
            if (!(parameter is Boolean showCs))
            {
                // A missing or non-bool parameter defaults to true, which selects the file without
                // the "_NS" suffix. Only an explicit false selects the "_NS" file.
                showControlScheme = true;
            }
            else
                showControlScheme = showCs;

            switch (value.WarningType)
            {
                case BravodexWarning.BravodexWarningType.CrashImpact:
                    // Each paired case returns the plain name when showControlScheme is true and
                    // the name ending in "_NS" when it is false.
                    return showControlScheme ? new[] {"Warn_CrashImpact.mp4"} : new[] {"Warn_CrashImpact_NS.mp4"};
                case BravodexWarning.BravodexWarningType.Time:
                    return showControlScheme ? new[] {"Warn_PauseEvery6To8.mp4"} : new[] {"Warn_PauseEvery6To8_NS.mp4"};
                // Both dithering types share one clip pair.
                case BravodexWarning.BravodexWarningType.DitheringHorizontal:
                case BravodexWarning.BravodexWarningType.DitheringOther:
                    return showControlScheme ? new[] {"Warn_DitheringHorizontal.mp4"} : new[] {"Warn_DitheringHorizontal_NS.mp4"};
                case BravodexWarning.BravodexWarningType.LowSpeed:
                    return showControlScheme ? new[] {"Warn_LowSpeed.mp4"} : new[] {"Warn_LowSpeed_NS.mp4"};
                case BravodexWarning.BravodexWarningType.ReqSupportTip:
                    // ReqSupportTip, ChangePathType and Gimbal have a single file, so
                    // showControlScheme is ignored for them.
                    return new[] {"Warn_WouldYouLikeSomeHelp.mp4"};
                case BravodexWarning.BravodexWarningType.ChangePathType:
                    return new [] {"Warn_ChangePathType.mp4"};
                case BravodexWarning.BravodexWarningType.Gimbal:
                    return new [] {"Warn_Gimbal.mp4"};
                case BravodexWarning.BravodexWarningType.RotationTooFast:
                    return showControlScheme ? new[] {"Warn_RotationTooFast.mp4"} : new[] {"Warn_RotationTooFast_NS.mp4"};
                // Pitch/roll and body-yaw warnings share one clip pair.
                case BravodexWarning.BravodexWarningType.ExcessPitchRoll:
                case BravodexWarning.BravodexWarningType.ExcessBodyYaw:
                    return showControlScheme ? new[] {"Warn_ExcessPitchRollBodyYaw.mp4"} : new[] {"Warn_ExcessPitchRollBodyYaw_NS.mp4"};
                // UnexpectedMovement and UnexpectedRotation have a video here, but the
                // short-message converter gives them its enum-name fallback text.
                case BravodexWarning.BravodexWarningType.UnexpectedMovement:
                    return new[] {"Warn_UnexpectedMovement.mp4"};
                case BravodexWarning.BravodexWarningType.UnexpectedRotation:
                    return new[] {"Warn_UnexpectedRotation.mp4"};
                case BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin:
                    return new[] {"Warn_ReturnToStart.mp4"};
                case BravodexWarning.BravodexWarningType.VeryLargeError:
                    return new[] {"Warn_OpenShape.mp4"};
                default:
                    // Any other type, including Summary, ShapeCrossover, SmallErrorTip and
                    // SquareUpTip, has no video and yields null.
                    return null;
            }
        }
    }
}
