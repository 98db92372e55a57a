/*
 * Maps onboarding tip stages to localised body text for MvvmCross bindings, with one converter for
 * the original Stage enum and one for Stage_NewOnBoarding. Each Convert is a plain switch, and any
 * stage without a case gives an empty string.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Settings;
using Logger = SolsaVel.Core.Logging.Logger;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Binding converter from the original Stage enum to a tip body string, taken from the
    /// Strings.Localisation resources.
    /// </summary>
    public class OnBoardingStageToBodyConverter : MvxValueConverter<OnBoardingSettings.Stage, string>
    {
        protected override string Convert(OnBoardingSettings.Stage value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key numbers do not follow enum order: TipVideo_TurnOn gives Body_1,
            // ReferencePoint gives Body_2 and Accuracy gives Body_7. The same number is used for
            // the stage's title key and video file name in the sibling converters.
            switch (value)
            {
                case OnBoardingSettings.Stage.TipVideo_Accuracy:
                    return Strings.Localisation.On_Boarding_Tips_Body_7;
                case OnBoardingSettings.Stage.TipVideo_MoveQuickly:
                    return Strings.Localisation.On_Boarding_Tips_Body_5;
                case OnBoardingSettings.Stage.TipVideo_Obstacles:
                    return Strings.Localisation.On_Boarding_Tips_Body_8;
                case OnBoardingSettings.Stage.TipVideo_Pause:
                    return Strings.Localisation.On_Boarding_Tips_Body_6;
                case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Gently:
                    return Strings.Localisation.On_Boarding_Tips_Body_4;
                case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Intro:
                    return Strings.Localisation.On_Boarding_Tips_Body_3;
                case OnBoardingSettings.Stage.TipVideo_ReferencePoint:
                    return Strings.Localisation.On_Boarding_Tips_Body_2;
                case OnBoardingSettings.Stage.TipVideo_TakeTime:
                    return Strings.Localisation.On_Boarding_Tips_Body_9;
                case OnBoardingSettings.Stage.TipVideo_TurnOn:
                    return Strings.Localisation.On_Boarding_Tips_Body_1;
                case OnBoardingSettings.Stage.TipVideo_RequestSupport:
                    return Strings.Localisation.On_Boarding_Tips_Body_10;
            }
            // Any Stage value without a case falls through to an empty string rather than null or
            // an exception, so a bound label simply shows nothing.
            return string.Empty;
        }
    }

    /// <summary>
    /// Same kind of mapping for the five Stage_NewOnBoarding values. It reuses the body keys of the
    /// matching original tips, such as Pause giving Body_6 as TipVideo_Pause does.
    /// </summary>
    public class OnBoardingStageToBodyConverter_NewOnBoarding : MvxValueConverter<OnBoardingSettings.Stage_NewOnBoarding, string>
    {
        protected override string Convert(OnBoardingSettings.Stage_NewOnBoarding value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly:
                    // Unlike the other cases, MoveQuickly returns this literal text instead of a
                    // localisation entry, so it reads the same in every culture.
                    return "Improve measurement accuracy by moving quickly and consistently.\n\nAvoid swinging or rotating the Bravodex Device.";
                case OnBoardingSettings.Stage_NewOnBoarding.Pause:
                    return Strings.Localisation.On_Boarding_Tips_Body_6;
                case OnBoardingSettings.Stage_NewOnBoarding.BeGentle:
                    return Strings.Localisation.On_Boarding_Tips_Body_4;
                case OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint:
                    return Strings.Localisation.On_Boarding_Tips_Body_2;
                case OnBoardingSettings.Stage_NewOnBoarding.OnAndOff:
                    return Strings.Localisation.On_Boarding_Tips_Body_1;
            }
            // Values without a case give an empty string, as in the converter above.
            return string.Empty;
        }
    }
}
