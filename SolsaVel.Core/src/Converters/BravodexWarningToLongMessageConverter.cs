/*
 * Picks the localised long message for a warning, for binding through MvvmCross. Summary warnings
 * return their own SummaryString instead of a localised text, and crash impact has a simplified
 * variant chosen by the converter parameter. Other types map one to one, with both dithering types
 * sharing a message, and any unmatched type returns an empty string rather than a placeholder.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Strings;
using BravaFen;

namespace SolsaVel.Core.Converters;

public class BravodexWarningToLongMessageConverter : MvxValueConverter<BravodexWarning, string>
{
    protected override string Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
    {
        switch (value.WarningType)
        {
            // The summary text is carried by the warning itself, so it is returned as is and no
            // localisation lookup happens.
            case BravodexWarning.BravodexWarningType.Summary:
                return value.SummaryString;
            case BravodexWarning.BravodexWarningType.CrashImpact:
                var simplifiedWarning = false;
                // Only a bool parameter set to true selects the simplified message; a string such
                // as "true", null, or any other type leaves the full message.
                if (parameter is bool showWarning)
                {
                    simplifiedWarning = showWarning;
                }
                return simplifiedWarning ? Localisation.WarnMsgCrashImpact_STICK : Localisation.WarnMsgCrashImpact;
            case BravodexWarning.BravodexWarningType.Time:
                return Localisation.WarnMsgTime;
            case BravodexWarning.BravodexWarningType.RotationTooFast:
                return Localisation.WarnMsgRotate;
            case BravodexWarning.BravodexWarningType.DitheringHorizontal:
            case BravodexWarning.BravodexWarningType.DitheringOther:
                return Localisation.WarnMsgDitherH;
            case BravodexWarning.BravodexWarningType.LowSpeed:
                return Localisation.WarnMsgSpeed;
            case BravodexWarning.BravodexWarningType.ExcessPitchRoll:
                return Localisation.WarnMsgPitchRoll;
            case BravodexWarning.BravodexWarningType.ExcessBodyYaw:
                return Localisation.WarnMsgBodyYaw;
            case BravodexWarning.BravodexWarningType.ShapeCrossover:
                return Localisation.WarnMsgShapeCrossover;
            case BravodexWarning.BravodexWarningType.SmallErrorTip:
                return Localisation.WarnMsgSmallError;
            case BravodexWarning.BravodexWarningType.SquareUpTip:
                return Localisation.WarnMsgSquareUp;
            case BravodexWarning.BravodexWarningType.ReqSupportTip:
                return Localisation.WarnMsgReqSupport;
            case BravodexWarning.BravodexWarningType.VeryLargeError:
                return Localisation.WarnMsgVLE;
            case BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin:
                return Localisation.WarnMsgStartFinishSamePointAutoJoin;
            case BravodexWarning.BravodexWarningType.ChangePathType:
                return Localisation.WarnMsgChangePathType;
            case BravodexWarning.BravodexWarningType.Gimbal:
                return Localisation.WarnMsgGimbal;
            // An empty string means unmatched types show no text at all, unlike the description
            // converter's fallback.
            default:
                return string.Empty;
        }
    }
}
