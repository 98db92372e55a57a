/*
 * Maps onboarding tip stages to title strings for MvvmCross bindings. The converter for the
 * original Stage enum reads localised title keys, and the one for Stage_NewOnBoarding returns
 * literal text. Both return an empty string for any value without a case.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Settings;
using Logger = SolsaVel.Core.Logging.Logger;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Binding converter from the original Stage enum to a localised tip title.
    /// </summary>
    public class OnBoardingStageToTitleConverter : MvxValueConverter<OnBoardingSettings.Stage, string>
    {
        protected override string Convert(OnBoardingSettings.Stage value, Type targetType, object parameter, CultureInfo culture)
        {
            // Title_N pairs with Body_N and TipN.mp4 for the same stage. For example,
            // TipVideo_MoveQuickly gives Title_5, Body_5 and Tip5.mp4.
            switch (value)
            {
                case OnBoardingSettings.Stage.TipVideo_Accuracy:
                    return Strings.Localisation.On_Boarding_Tips_Title_7;
                case OnBoardingSettings.Stage.TipVideo_MoveQuickly:
                    return Strings.Localisation.On_Boarding_Tips_Title_5;
                case OnBoardingSettings.Stage.TipVideo_Obstacles:
                    return Strings.Localisation.On_Boarding_Tips_Title_8;
                case OnBoardingSettings.Stage.TipVideo_Pause:
                    return Strings.Localisation.On_Boarding_Tips_Title_6;
                case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Gently:
                    return Strings.Localisation.On_Boarding_Tips_Title_4;
                case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Intro:
                    return Strings.Localisation.On_Boarding_Tips_Title_3;
                case OnBoardingSettings.Stage.TipVideo_ReferencePoint:
                    return Strings.Localisation.On_Boarding_Tips_Title_2;
                case OnBoardingSettings.Stage.TipVideo_TakeTime:
                    return Strings.Localisation.On_Boarding_Tips_Title_9;
                case OnBoardingSettings.Stage.TipVideo_TurnOn:
                    return Strings.Localisation.On_Boarding_Tips_Title_1;
                case OnBoardingSettings.Stage.TipVideo_RequestSupport:
                    return Strings.Localisation.On_Boarding_Tips_Title_10;
            }
            // A stage without a case yields an empty title, not null.
            return string.Empty;
        }
    }

    /// <summary>
    /// Title converter for Stage_NewOnBoarding. Every case returns a fixed literal, so the culture
    /// argument has no effect on the result.
    /// </summary>
    public class OnBoardingStageToTitleConverter_NewOnBoarding : MvxValueConverter<OnBoardingSettings.Stage_NewOnBoarding, string>
    {
        protected override string Convert(OnBoardingSettings.Stage_NewOnBoarding value, Type targetType, object parameter, CultureInfo culture)
        {
            // The literals are paired with the body and video converters for the same value. For
            // example, BeGentle gets this title, Body_4 and Tip4.mp4.
            switch (value)
            {
                case OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly:
                    return "Move Quickly";
                case OnBoardingSettings.Stage_NewOnBoarding.Pause:
                    return "Pause ever 6 to 8 seconds";
                case OnBoardingSettings.Stage_NewOnBoarding.BeGentle:
                    return "Be Gentle";
                case OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint:
                    return "Measurement reference point";
                case OnBoardingSettings.Stage_NewOnBoarding.OnAndOff:
                    return "Switching Bravodex on and off";
            }
            // Values without a case give an empty string, as in the other converters.
            return string.Empty;
        }
    }

}
