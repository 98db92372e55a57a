/*
 * Maps a coach feedback item to four pieces of display text: a title, a short message, a long
 * message and a description. Each converter switches on the item's FeedbackType and returns an
 * entry from the Localisation resources, so the four switches have to be kept in step when a
 * feedback type is added. The title and short-message converters also take an optional bool
 * parameter that picks between the in-progress and the finished wording for ChangePathType. The
 * short-message converter adds an occurrence count for consolidated items. The description
 * converter picks a variant by the item's FeedbackLevel for two of the types.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Produces the heading for a feedback item; the bound value is dereferenced without a null
    /// check, so a null item must not reach it.
    /// </summary>
    public class FeedbackItemToTitleConverter : MvxValueConverter<IFeedbackItem, string>
    {
        protected override string Convert(IFeedbackItem value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no parameter the item is treated as active feedback, so ChangePathType gets the
            // in-progress wording by default.
            var activeFeedback = true;
            if (parameter != null)
            {
                // When a parameter is supplied it must be a boxed bool, because it is unboxed with
                // a direct cast rather than tested with "is".
                activeFeedback = (bool)parameter;
            }
            switch (value.FeedbackType)
            {
                // Summary items carry their own text in SummaryString instead of a fixed resource
                // string.
                case FeedbackType.Summary:
                    return value.SummaryString;

                case FeedbackType.CrashImpact:
                    return Localisation.WarnCrashImpact;

                case FeedbackType.Time:
                    return Localisation.WarnTime;

                case FeedbackType.RotationTooFast:
                    return Localisation.WarnRotate;

                // Both dithering kinds share the horizontal dithering text, so the user sees one
                // title for either.
                case FeedbackType.DitheringHorizontal:
                case FeedbackType.DitheringOther:
                    return Localisation.WarnDitherH;

                case FeedbackType.LowSpeed:
                    return Localisation.WarnSpeed;

                case FeedbackType.ExcessPitchRoll:
                    return Localisation.WarnPitchRoll;

                case FeedbackType.ExcessBodyYaw:
                    return Localisation.WarnBodyYaw;

                case FeedbackType.ShapeCrossover:
                    return Localisation.WarnShapeCrossover;

                case FeedbackType.SmallErrorTip:
                    return Localisation.WarnSmallError;

                case FeedbackType.SquareUpTip:
                    return Localisation.WarnSquareUp;

                case FeedbackType.ReqSupportTip:
                    return Localisation.WarnReqSupport;

                case FeedbackType.VeryLargeError:
                    return Localisation.WarnVLE;

                case FeedbackType.StartFinishSamePointAutoJoin:
                    return Localisation.WarnStartFinishSamePointAutoJoin;

                // The one case that depends on the parameter: active feedback shows the
                // in-progress wording, and anything else shows the settled wording.
                case FeedbackType.ChangePathType:
                    if (activeFeedback)
                    {
                        return Localisation.WarnInProgressChangePathType;
                    }
                    else
                    {
                        return Localisation.WarnChangePathType;
                    }

                case FeedbackType.Gimbal:
                    return Localisation.WarnGimbal;
                case FeedbackType.Try3d:
                    return Localisation.WarnTry3d;

                // Types without a case fall through to their enum name plus a marker, for example
                // "UnexpectedMovement (string missing)", so an untranslated type still shows some
                // text instead of blank.
                default:
                    return value.FeedbackType.ToString() + " (string missing)";
            }
        }
    }
    /// <summary>
    /// Same mapping as the title converter, plus an occurrence suffix for consolidated items;
    /// unlike the title converter it accepts a null item.
    /// </summary>
    public class FeedbackItemToShortMessageConverter : MvxValueConverter<IFeedbackItem, string>
    {
        protected override string Convert(IFeedbackItem value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item gives an empty string rather than throwing.
            if (value == null)
                return string.Empty;
            // The default here is false, the opposite of the title converter, and a parameter that
            // is not a bool is ignored instead of throwing.
            var activeFeedback = false;
            if (parameter is bool boolParameter)
                activeFeedback = boolParameter;
            // The text is collected in a variable rather than returned from each case, so the
            // count suffix below can be added to every branch, the default included.
            string messageToDisplay;
            switch (value.FeedbackType)
            {
                case FeedbackType.Summary:
                    messageToDisplay = value.SummaryString;
                    break;
                case FeedbackType.CrashImpact:
                    messageToDisplay = Localisation.WarnCrashImpact;
                    break;

                case FeedbackType.Time:
                    messageToDisplay = Localisation.WarnTime;
                    break;

                case FeedbackType.RotationTooFast:
                    messageToDisplay = Localisation.WarnRotate;
                    break;

                case FeedbackType.DitheringHorizontal:
                case FeedbackType.DitheringOther:
                    messageToDisplay = Localisation.WarnDitherH;
                    break;

                case FeedbackType.LowSpeed:
                    messageToDisplay = Localisation.WarnSpeed;
                    break;

                case FeedbackType.ExcessPitchRoll:
                    messageToDisplay = Localisation.WarnPitchRoll;
                    break;

                case FeedbackType.ExcessBodyYaw:
                    messageToDisplay = Localisation.WarnBodyYaw;
                    break;

                case FeedbackType.ShapeCrossover:
                    messageToDisplay = Localisation.WarnShapeCrossover;
                    break;

                case FeedbackType.SmallErrorTip:
                    messageToDisplay = Localisation.WarnSmallError;
                    break;

                case FeedbackType.SquareUpTip:
                    messageToDisplay = Localisation.WarnSquareUp;
                    break;

                case FeedbackType.ReqSupportTip:
                    messageToDisplay = Localisation.WarnReqSupport;
                    break;

                case FeedbackType.VeryLargeError:
                    messageToDisplay = Localisation.WarnVLE;
                    break;

                case FeedbackType.StartFinishSamePointAutoJoin:
                    messageToDisplay = Localisation.WarnStartFinishSamePointAutoJoin;
                    break;

                // Without a true parameter the settled ChangePathType wording is used.
                case FeedbackType.ChangePathType:
                    if (activeFeedback)
                    {
                        messageToDisplay = Localisation.WarnInProgressChangePathType;
                    }
                    else
                    {
                        messageToDisplay = Localisation.WarnChangePathType;
                    }
                    break;

                case FeedbackType.Gimbal:
                    messageToDisplay = Localisation.WarnGimbal;
                    break;
                case FeedbackType.Try3d:
                    messageToDisplay = Localisation.WarnTry3d;
                    break;
                case FeedbackType.Warn_Setting_Out_Slope:
                    messageToDisplay = Localisation.Warn_Setting_Out_Slope;
                    break;
                default:
                    // Missing translations show up as the enum name plus a marker, and may still
                    // get a count suffix after it.
                    messageToDisplay = $"{value.FeedbackType} (string missing)";
                    break;
            }
            // A consolidated item that groups several occurrences shows their number: three
            // instances turn "text" into "text (3)", while a single instance or a null list adds
            // nothing.
            if (value is ConsolidatedFeedbackItem consolidatedItem)
            {
                if (consolidatedItem.FeedbackItemInstances != null && consolidatedItem.FeedbackItemInstances.Count > 1)
                    messageToDisplay += $" ({consolidatedItem.FeedbackItemInstances.Count})";
            }

            return messageToDisplay;
        }
    }
    /// <summary>
    /// Gives the longer explanation for a feedback item; the value is dereferenced without a null
    /// check.
    /// </summary>
    public class FeedbackItemToLongMessageConverter : MvxValueConverter<IFeedbackItem, string>
    {
        protected override string Convert(IFeedbackItem value, Type targetType, object parameter, CultureInfo culture)
        {
            // Summary and any type without a case return String.Empty, so a view bound to this can
            // tell that there is no long message.
            switch (value.FeedbackType)
            {
                case FeedbackType.CrashImpact:
                    return Localisation.WarnMsgCrashImpact;

                case FeedbackType.Time:
                    return Localisation.WarnMsgTime;

                case FeedbackType.RotationTooFast:
                    return Localisation.WarnMsgRotate;

                case FeedbackType.DitheringHorizontal:
                case FeedbackType.DitheringOther:
                    return Localisation.WarnMsgDitherH;

                case FeedbackType.LowSpeed:
                    return Localisation.WarnMsgSpeed;

                case FeedbackType.ExcessPitchRoll:
                    return Localisation.WarnMsgPitchRoll;

                case FeedbackType.ExcessBodyYaw:
                    return Localisation.WarnMsgBodyYaw;

                case FeedbackType.ShapeCrossover:
                    return Localisation.WarnMsgShapeCrossover;

                case FeedbackType.SmallErrorTip:
                    return Localisation.WarnMsgSmallError;

                case FeedbackType.SquareUpTip:
                    return Localisation.WarnMsgSquareUp;

                case FeedbackType.ReqSupportTip:
                    return Localisation.WarnMsgReqSupport;

                case FeedbackType.VeryLargeError:
                    return Localisation.WarnMsgVLE;

                case FeedbackType.StartFinishSamePointAutoJoin:
                    return Localisation.WarnMsgStartFinishSamePointAutoJoin;

                // The parameter is not read here, so ChangePathType always gets the same long
                // message.
                case FeedbackType.ChangePathType:
                    return Localisation.WarnMsgChangePathType;

                case FeedbackType.Gimbal:
                    return Localisation.WarnMsgGimbal;
                case FeedbackType.Try3d:
                    return Localisation.WarnMsgTry3d;

                default:
                    return String.Empty;
            }
        }
    }
    /// <summary>
    /// Gives the descriptive body text for a feedback item; the value must not be null.
    /// </summary>
    public class FeedbackItemToDescMessageConverter : MvxValueConverter<IFeedbackItem, string>
    {
        protected override string Convert(IFeedbackItem value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value.FeedbackType)
            {
                case FeedbackType.CrashImpact:
                    // An Error-level item gets the first description variant, and every other
                    // level gets the second.
                    return value.FeedbackLevel == FeedbackLevel.Error ? Localisation.WarnDescCrashImpact1 : Localisation.WarnDescCrashImpact2;

                case FeedbackType.Time:
                    return Localisation.WarnDescTime;

                case FeedbackType.RotationTooFast:
                    // Same level split as CrashImpact: Error picks the first rotate text, and
                    // anything else the second.
                    return value.FeedbackLevel == FeedbackLevel.Error ? Localisation.WarnDescRotate1 : Localisation.WarnDescRotate2;

                case FeedbackType.DitheringHorizontal:
                case FeedbackType.DitheringOther:
                    return Localisation.WarnDescDitherH;

                case FeedbackType.LowSpeed:
                    return Localisation.WarnDescSpeed;

                case FeedbackType.ExcessPitchRoll:
                    return Localisation.WarnDescPitchRoll;

                case FeedbackType.ExcessBodyYaw:
                    return Localisation.WarnDescBodyYaw;

                case FeedbackType.ShapeCrossover:
                    return Localisation.WarnDescShapeCrossover;

                case FeedbackType.SmallErrorTip:
                    return Localisation.WarnDescSmallError;

                case FeedbackType.SquareUpTip:
                    return Localisation.WarnDescSquareUp;

                case FeedbackType.ReqSupportTip:
                    return Localisation.WarnDescReqSupport;

                case FeedbackType.VeryLargeError:
                    return Localisation.WarnDescVLE;

                case FeedbackType.StartFinishSamePointAutoJoin:
                    return Localisation.WarnDescStartFinishSamePointAutoJoin;

                case FeedbackType.ChangePathType:
                    return Localisation.WarnDescChangePathType;

                case FeedbackType.Gimbal:
                    return Localisation.WarnDescGimbal;
                case FeedbackType.Try3d:
                    return Localisation.WarnDescTry3d;
                case FeedbackType.Warn_Setting_Out_Slope:
                    return Localisation.Warn_Desc_Setting_Out_Slope;

                default:
                    // Unmapped types, Summary included, return the enum name plus a marker, for
                    // example "Summary (text missing)".
                    return value.FeedbackType.ToString() + " (text missing)";
            }
        }
    }
}
