/*
 * Picks the localised short description for a device warning, for binding through MvvmCross. The
 * warning type selects the text; for crash impact and rotation the level also matters, with
 * Warning level giving the first variant and every other level the second. Both dithering types
 * share one description. Any type without a case, such as Summary, yields the type name followed
 * by " (text missing)", so an unmapped type still shows visible text.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Strings;
using BravaFen;

namespace SolsaVel.Core.Converters;
public class BravodexWarningToDescMessageConverter : MvxValueConverter<BravodexWarning, string>
{
    protected override string Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
    {
        // Unlike the long-message converter, the converter parameter is ignored here.
        return value.WarningType switch
        {
            BravodexWarning.BravodexWarningType.CrashImpact => value.Level == BravodexWarning.WarningLevel.Warning ? Localisation.WarnDescCrashImpact1 : Localisation.WarnDescCrashImpact2,
            BravodexWarning.BravodexWarningType.Time => Localisation.WarnDescTime,
            BravodexWarning.BravodexWarningType.RotationTooFast => value.Level == BravodexWarning.WarningLevel.Warning ? Localisation.WarnDescRotate1 : Localisation.WarnDescRotate2,
            BravodexWarning.BravodexWarningType.DitheringHorizontal or BravodexWarning.BravodexWarningType.DitheringOther => Localisation.WarnDescDitherH,
            BravodexWarning.BravodexWarningType.LowSpeed => Localisation.WarnDescSpeed,
            BravodexWarning.BravodexWarningType.ExcessPitchRoll => Localisation.WarnDescPitchRoll,
            BravodexWarning.BravodexWarningType.ExcessBodyYaw => Localisation.WarnDescBodyYaw,
            BravodexWarning.BravodexWarningType.ShapeCrossover => Localisation.WarnDescShapeCrossover,
            BravodexWarning.BravodexWarningType.SmallErrorTip => Localisation.WarnDescSmallError,
            BravodexWarning.BravodexWarningType.SquareUpTip => Localisation.WarnDescSquareUp,
            BravodexWarning.BravodexWarningType.ReqSupportTip => Localisation.WarnDescReqSupport,
            BravodexWarning.BravodexWarningType.VeryLargeError => Localisation.WarnDescVLE,
            BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin => Localisation.WarnDescStartFinishSamePointAutoJoin,
            BravodexWarning.BravodexWarningType.ChangePathType => Localisation.WarnDescChangePathType,
            BravodexWarning.BravodexWarningType.Gimbal => Localisation.WarnDescGimbal,
            _ => value.WarningType.ToString() + " (text missing)"
        };
    }
}
