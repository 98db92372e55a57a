/*
 * Converts a warning into the title text shown for it. The warning's type picks one localised
 * string in a switch, and that string is returned as it is. Summary warnings carry their own text,
 * and only ChangePathType reads the bool parameter. Nothing is stored between calls, so each
 * result depends only on the warning and the parameter.
 */
using System;
using System.Globalization;
using SolsaVel.Core.Strings;
using BravaFen;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Takes a BravodexWarning and returns its title.
    /// </summary>
    public class BravodexWarningToTitleConverter : MvxValueConverter<BravodexWarning, string>
    {
        /// <summary>
        /// Same mapping as BravodexWarningToShortMessageConverter, but the occurrence count is
        /// never appended. Keep the two switches in step when warning types are added.
        /// </summary>
        protected override string Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter defaults to true here, so ChangePathType gets the in-progress
            // wording unless false is passed. The short-message converter defaults the other way.
            // A non-bool parameter throws InvalidCastException.
            bool message = true;
            if (parameter != null)
            {
                message = (Boolean)parameter;
            }

            string stringItem;

            switch (value.WarningType)
            {
                // A summary's title is its own SummaryString, taken from the warning data rather
                // than from Localisation.
                case BravodexWarning.BravodexWarningType.Summary:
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
                // DitheringOther has no wording of its own and shows the horizontal-dithering
                // text.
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
                    // Despite its name, message is read only here, to choose between the two
                    // ChangePathType texts. For example, a null parameter leaves it true and gives
                    // WarnInProgressChangePathType.
                    stringItem = message ? Localisation.WarnInProgressChangePathType : Localisation.WarnChangePathType;
                    break;
                case BravodexWarning.BravodexWarningType.Gimbal:
                    stringItem = Localisation.WarnGimbal;
                    break;
                // Unmapped types show the enum name plus " (string missing)".
                default:
                    stringItem = value.WarningType + " (string missing)";
                    break;
            }

            // No occurrence suffix is added. A LowSpeed warning with Occurrences of 3 gives just
            // the speed text, where the short-message converter gives that text followed by "
            // (3)".
            return stringItem;
        }
    }
}
