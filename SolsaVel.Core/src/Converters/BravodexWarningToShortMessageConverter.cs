/*
 * Maps a BravodexWarning to the short localised text shown for it. The text is picked by warning
 * type, and a count of occurrences is appended when there is more than one. An optional bool
 * parameter marks a path still in progress, and only the ChangePathType wording reads it. Summary
 * warnings carry their own text in SummaryString and never get a count.
 */
using System;
using System.Globalization;
using SolsaVel.Core.Strings;
using BravaFen;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Takes a BravodexWarning and returns a SUMMARY short message.
    /// </summary>
    public class BravodexWarningToShortMessageConverter : MvxValueConverter<BravodexWarning, string>
    {
        protected override string Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
        {
            bool inProgress = false;
            if (parameter != null)
            {
                // With no parameter the warning counts as not in progress. A non-null parameter is
                // unboxed straight to bool, so a parameter of any other type throws
                // InvalidCastException.
                inProgress = (Boolean)parameter;
            }

            string stringItem;

            switch (value.WarningType)
            {
                case BravodexWarning.BravodexWarningType.Summary:
                    // Summary text comes from the warning itself, not from Localisation.
                    stringItem = value.SummaryString;
                    break;
                case BravodexWarning.BravodexWarningType.CrashImpact:
                    stringItem = Localisation.WarnCrashImpact;
                    break;
                case BravodexWarning.BravodexWarningType.Time:
                    stringItem = Localisation.WarnTime;
                    break;
                case BravodexWarning.BravodexWarningType.RotationTooFast:
                    stringItem = Localisation.WarnRotate;
                    break;
                // DitheringHorizontal and DitheringOther share the horizontal dithering text.
                case BravodexWarning.BravodexWarningType.DitheringHorizontal:
                case BravodexWarning.BravodexWarningType.DitheringOther:
                    stringItem = Localisation.WarnDitherH;
                    break;
                case BravodexWarning.BravodexWarningType.LowSpeed:
                    stringItem = Localisation.WarnSpeed;
                    break;
                case BravodexWarning.BravodexWarningType.ExcessPitchRoll:
                    stringItem = Localisation.WarnPitchRoll;
                    break;
                case BravodexWarning.BravodexWarningType.ExcessBodyYaw:
                    stringItem = Localisation.WarnBodyYaw;
                    break;
                case BravodexWarning.BravodexWarningType.ShapeCrossover:
                    stringItem = Localisation.WarnShapeCrossover;
                    break;
                case BravodexWarning.BravodexWarningType.SmallErrorTip:
                    stringItem = Localisation.WarnSmallError;
                    break;
                case BravodexWarning.BravodexWarningType.SquareUpTip:
                    stringItem = Localisation.WarnSquareUp;
                    break;
                case BravodexWarning.BravodexWarningType.ReqSupportTip:
                    stringItem = Localisation.WarnReqSupport;
                    break;
                case BravodexWarning.BravodexWarningType.VeryLargeError:
                    stringItem =  Localisation.WarnVLE;
                    break;
                case BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin:
                    stringItem = Localisation.WarnStartFinishSamePointAutoJoin;
                    break;
                case BravodexWarning.BravodexWarningType.ChangePathType:
                    // This is the only case that reads the in-progress flag.
                    stringItem = inProgress ? Localisation.WarnInProgressChangePathType : Localisation.WarnChangePathType;
                    break;
                case BravodexWarning.BravodexWarningType.Gimbal:
                    stringItem = Localisation.WarnGimbal;
                    break;
                default:
                    // Types with no mapped string fall back to the enum name followed by " (string
                    // missing)". UnexpectedMovement and UnexpectedRotation have no case here, so
                    // they take this branch.
                    stringItem = value.WarningType + " (string missing)";
                    break;
            }

            // Repeated warnings get their count in brackets. For example, 3 occurrences of
            // LowSpeed give the WarnSpeed text followed by " (3)", while a count of 1 or less adds
            // nothing.
            if (value.WarningType != BravodexWarning.BravodexWarningType.Summary && value.Occurrences > 1)
                stringItem = stringItem + " (" + value.Occurrences.ToString() + ")";

            return stringItem;
        }
    }
}
