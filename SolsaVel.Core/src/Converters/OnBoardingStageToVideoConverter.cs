/*
 * Maps onboarding tip stages to bare video file names such as "Tip5.mp4", with one converter for
 * each stage enum. Each converter also has a public one-argument Convert, so code outside a
 * binding can get the file name directly. A stage without a case gives an empty string, so callers
 * that load the file must treat empty as "no video".
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Settings;
using Logger = SolsaVel.Core.Logging.Logger;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Converter from the original Stage enum to a tip video file name. The number in the name
    /// matches the Title/Body key number for the same stage.
    /// </summary>
    public class OnBoardingStageToVideoConverter : MvxValueConverter<OnBoardingSettings.Stage, string>
    {
        /// <summary>
        /// Direct-call overload. It fills the binding arguments with typeof(string), a null
        /// parameter and the current culture, none of which change the result.
        /// </summary>
        public string Convert(OnBoardingSettings.Stage value)
        {
            return Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
        }

        protected override string Convert(OnBoardingSettings.Stage value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case OnBoardingSettings.Stage.TipVideo_Accuracy:
                    return "Tip7.mp4";
                case OnBoardingSettings.Stage.TipVideo_MoveQuickly:
                    return "Tip5.mp4";
                case OnBoardingSettings.Stage.TipVideo_Obstacles:
                    return "Tip8.mp4";
                case OnBoardingSettings.Stage.TipVideo_Pause:
                    return "Tip6.mp4";
                case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Gently:
                    return "Tip4.mp4";
                case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Intro:
                    return "Tip3.mp4";
                case OnBoardingSettings.Stage.TipVideo_ReferencePoint:
                    return "Tip2.mp4";
                case OnBoardingSettings.Stage.TipVideo_TakeTime:
                    return "Tip9.mp4";
                case OnBoardingSettings.Stage.TipVideo_TurnOn:
                    return "Tip1.mp4";
                case OnBoardingSettings.Stage.TipVideo_RequestSupport:
                    return "Tip10.mp4";
            }
            // An empty string here means no video exists for the stage, so a caller must not build
            // a file path from it.
            return string.Empty;
        }
    }

    /// <summary>
    /// Video file names for Stage_NewOnBoarding, reusing the original tip files. For example, Pause
    /// and TipVideo_Pause both give "Tip6.mp4".
    /// </summary>
    public class OnBoardingStageToVideoConverter_NewOnBoarding : MvxValueConverter<OnBoardingSettings.Stage_NewOnBoarding, string>
    {
        /// <summary>
        /// Same direct-call overload as in the converter above.
        /// </summary>
        public string Convert(OnBoardingSettings.Stage_NewOnBoarding value)
        {
            return Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
        }

        protected override string Convert(OnBoardingSettings.Stage_NewOnBoarding value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly:
                    return "Tip5.mp4";
                case OnBoardingSettings.Stage_NewOnBoarding.Pause:
                    return "Tip6.mp4";
                case OnBoardingSettings.Stage_NewOnBoarding.BeGentle:
                    return "Tip4.mp4";
                case OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint:
                    return "Tip2.mp4";
                case OnBoardingSettings.Stage_NewOnBoarding.OnAndOff:
                    return "Tip1.mp4";
            }
            // Empty result for any value without a case.
            return string.Empty;
        }
    }
}
