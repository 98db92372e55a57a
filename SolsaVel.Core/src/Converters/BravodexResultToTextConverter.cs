/*
 * Turns a measurement result layer into display text plus labelled value pairs, for binding
 * through MvvmCross. Convert dispatches on the runtime type of the layer's specific result and,
 * for several types, on the measurement mode, then hands each number to the Get*String helpers.
 * Those helpers look up the unit chosen in MeasuringUnitsSettings (or an override), log an error
 * and fall back to a fixed metric format when the lookup returns null, and, for linear values,
 * rewrite fractions such as 3/8 into superscript and subscript digits. Which value is shown for
 * circles, arcs and error percentages is read from MeasurementModeOptionSettings at call time, so
 * a changed setting affects the next conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MvvmCross.Converters;
using SytaRia;
using ZalleVik;
using BravaFen;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Converters.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.Converters;

public class BravodexResultToTextConverter : MvxValueConverter<MeasurementResultLayer, SolsaVel.Core.Converters.Models.BravodexTextConverterResult>
{
#pragma warning restore CS8625

#pragma warning disable CS8618
    /// <summary>
    /// Shared result with empty text and no pairs; the same instance is returned for a null layer
    /// and for unmatched results, so any change to it would be seen by all of those callers.
    /// </summary>
    private BravodexTextConverterResult _emptyConverterResult;
#pragma warning restore CS8618

    public BravodexResultToTextConverter()
    {
        _emptyConverterResult = new BravodexTextConverterResult(string.Empty, new List<(string, string)>());
    }

    /// <summary>
    /// Builds "area (volume)" from the magnitudes of both values, so a negative signed area or
    /// volume is shown positive, and records each piece under its localised label; e.g. area -12.5
    /// and volume 3 become the area string of 12.5 followed by the volume string of 3 in
    /// parentheses.
    /// </summary>
    public SolsaVel.Core.Converters.Models.BravodexTextConverterResult ConvertSurface(float area, float volume)
    {
        StringBuilder textBuilder = new();
        var resultTuples = new List<(string, string)>();

        var convertedArea = GetAreaString(Math.Abs(area));
        textBuilder.Append(convertedArea);
        resultTuples.Add((Strings.Localisation.Layer_Surface_Area, convertedArea));

        var concatenatedVolume = GetVolumeString(Math.Abs(volume));
        textBuilder.Append(" (");
        textBuilder.Append(concatenatedVolume);
        textBuilder.Append(")");
        resultTuples.Add((Strings.Localisation.Layer_Volume, concatenatedVolume));
        return new BravodexTextConverterResult(textBuilder.ToString(), resultTuples);
    }

    /// <summary>
    /// Passes the bool straight through as the converter parameter, so param true suppresses the
    /// start-finish error in polygon and sequence results.
    /// </summary>
    public SolsaVel.Core.Converters.Models.BravodexTextConverterResult Convert(SolsaVel.Core.GarneRio.Models.MeasurementResultLayer? value, bool param = false) => Convert(value, typeof (string), param, CultureInfo.CurrentCulture);

    /// <summary>
    /// Null layers give the shared empty result. Otherwise the result type picks the case; most
    /// cases return text only, while polygon and sequence results also return labelled pairs.
    /// </summary>
    protected override SolsaVel.Core.Converters.Models.BravodexTextConverterResult Convert(MeasurementResultLayer? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return _emptyConverterResult;
        }


        // The parameter may arrive as a bool or as a string such as "True" from a binding; any
        // other value, or a string bool.TryParse rejects, leaves suppression off.
        var suppressLastLineError = false;
        if (parameter is bool suppressLastLineBool)
        {
            suppressLastLineError = suppressLastLineBool;
        }
        if (parameter is string suppressLastLineBoolString && bool.TryParse(suppressLastLineBoolString, out var suppressLastLine))
        {
            suppressLastLineError = suppressLastLine;
        }

        // The first matching type case wins, and any result type not listed falls to the sequence
        // handling in default.
        switch (value.SpecificResult)
        {
            case BravodexP2PResult p2p:
                return new BravodexTextConverterResult(GetDistanceString(p2p.Distance));
            case BravodexE2EResult e2e:
                return new BravodexTextConverterResult(GetDistanceString(e2e.Distance));
            case BravodexPerpendicularResult perpendicular:
                return new BravodexTextConverterResult(GetDistanceString(perpendicular.Distance));
            case BravodexHeightDiffResult heightDiff:
                var height = heightDiff.Distance;
                return new BravodexTextConverterResult(GetDistanceString(height));
            case BravodexPiperunResult piperun:
                return new BravodexTextConverterResult(GetDistanceString(piperun.Distance));
            case BravodexAngularResult angular:
                // AngleBetweenLines and AngleBetweenSurfaces read FlagSeparateSurface in opposite
                // senses: with the flag set only the surface angle is shown and lines show the
                // short not-applicable text, and with it clear the reverse. DigitalLevel shows the
                // notch angle when the notch option is enabled, else the flat angle; any other
                // mode shows an angle of 0.
                return value.Mode switch
                {
                    MeasurementMode.AngleBetweenLines => angular.FlagSeparateSurface ? new BravodexTextConverterResult(Strings.Localisation.Common_Not_Applicable_Short) : new BravodexTextConverterResult(GetAngleString(angular.AngleLines)),
                    MeasurementMode.AngleBetweenSurfaces => angular.FlagSeparateSurface ? new BravodexTextConverterResult(GetAngleString(angular.AngleSurface)) : new BravodexTextConverterResult(Strings.Localisation.Common_Not_Applicable_Short),
                    MeasurementMode.DigitalLevel => new BravodexTextConverterResult(GetAngleString(MeasurementModeOptionSettings.MMO_Digital_Notch_Enabled ? angular.AngleNotch : angular.AngleFlat)),
                    _ => new BravodexTextConverterResult(GetAngleString(0)),
                };
            case BravodexLevelsResult levels:
                // Vertical level modes render the Horizontal component with a left/right arrow and
                // horizontal level modes render the Vertical component with an up/down arrow; the
                // distance variants append the other component after a space, e.g.
                // HorizontalLevelAndDistance with Vertical -0.02 and Horizontal 1.5 gives the down
                // arrow with 0.02, then the two-way arrow with 1.5.
                return value.Mode switch
                {
                    MeasurementMode.VerticalLevel => new BravodexTextConverterResult(GetVerticalLevel(levels.Horizontal)),
                    MeasurementMode.HorizontalLevel => new BravodexTextConverterResult(GetHorizontalLevel(levels.Vertical)),
                    MeasurementMode.HorizontalLevelAndDistance => new BravodexTextConverterResult($"{GetHorizontalLevel(levels.Vertical)} {GetHorizontalDistance(levels.Horizontal)}"),
                    MeasurementMode.VerticalLevelAndDistance => new BravodexTextConverterResult($"{GetVerticalLevel(levels.Horizontal)} {GetVerticalDistance(levels.Vertical)}"),
                    _ => new BravodexTextConverterResult(GetDistanceString(0)),
                };
            case BravodexGradientResult gradient:
                // Gradient shows only the signed gradient, GradientAndDistance adds the horizontal
                // run, and RiseAndRun shows vertical then horizontal magnitudes with no gradient;
                // other modes show a zero gradient.
                return value.Mode switch
                {
                    MeasurementMode.Gradient => new BravodexTextConverterResult(GetGradient(gradient.Gradient)),
                    MeasurementMode.GradientAndDistance => new BravodexTextConverterResult($"{GetGradient(gradient.Gradient)} {GetHorizontalDistance(gradient.Horizontal)}"),
                    MeasurementMode.RiseAndRun => new BravodexTextConverterResult($"{GetVerticalDistance(gradient.Vertical)} {GetHorizontalDistance(gradient.Horizontal)}"),
                    _ => new BravodexTextConverterResult(GetGradient(0))
                };
            case BravodexCircleResult circleResult:
                switch (value.Mode)
                {
                    case MeasurementMode.Circle:
                        // If the display setting matches none of the four constants,
                        // circleOutputText stays empty and only the confidence suffix, if enabled,
                        // is returned.
                        var circleDisplay = MeasurementModeOptionSettings.MMO_Circle_Display;
                        var circleShowConfidence = MeasurementModeOptionSettings.MMO_CircleArc_Show_Confidence;
                        var circleOutputText = string.Empty;
                        // The confidence suffix is a space and the percentage in parentheses,
                        // appended after the chosen value.
                        var circleConfidencePercentageText = circleShowConfidence ? $" ({Units.LinearPercentageUnit.ConvertPlainText(circleResult.Confidence)})" : string.Empty;

                        switch (circleDisplay)
                        {
                            case MeasurementModeOptionSettings.CircleDisplayRadius:
                                circleOutputText = GetDistanceString(circleResult.Radius);
                                break;
                            case MeasurementModeOptionSettings.CircleDisplayDiameter:
                                circleOutputText = GetDistanceString(circleResult.Diameter);
                                break;
                            case MeasurementModeOptionSettings.CircleDisplayCircumference:
                                circleOutputText = GetDistanceString(circleResult.Circumference);
                                break;
                            case MeasurementModeOptionSettings.CircleDisplayArea:
                                circleOutputText = GetAreaString(circleResult.Area);
                                break;
                        }
                        return new BravodexTextConverterResult(string.Join(string.Empty, circleOutputText, circleConfidencePercentageText));
                    case MeasurementMode.Arc:
                        // Arc uses its own display setting but shares the confidence option with
                        // Circle; an unmatched setting again leaves only the optional suffix.
                        var arcDisplay = MeasurementModeOptionSettings.MMO_Arc_Display;
                        var arcShowConfidence = MeasurementModeOptionSettings.MMO_CircleArc_Show_Confidence;
                        var arcOutputText = string.Empty;
                        var arcConfidencePercentageText = arcShowConfidence ? $" ({Units.LinearPercentageUnit.ConvertPlainText(circleResult.Confidence)})" : string.Empty;

                        switch (arcDisplay)
                        {
                            case MeasurementModeOptionSettings.ArcDisplayArcLength:
                                arcOutputText = GetDistanceString(circleResult.ArcLength);
                                break;
                            case MeasurementModeOptionSettings.ArcDisplayArcAngle:
                                arcOutputText = GetAngleString(circleResult.ArcAngle);
                                break;
                            case MeasurementModeOptionSettings.ArcDisplaySegmentArea:
                                arcOutputText = GetAreaString(circleResult.SegmentArea);
                                break;
                            case MeasurementModeOptionSettings.ArcDisplayChordLength:
                                arcOutputText = GetDistanceString(circleResult.ChordLength);
                                break;
                            case MeasurementModeOptionSettings.ArcDisplayRadius:
                                arcOutputText = GetDistanceString(circleResult.Radius);
                                break;
                        }
                        return new BravodexTextConverterResult(string.Join(string.Empty, arcOutputText, arcConfidencePercentageText));
                    // Circle results in any other mode fall back to a zero distance.
                    default:
                        return new BravodexTextConverterResult(GetDistanceString(0));
                }
            case BravodexPolygonAreaResult polygon:
                // A polygon without an overall Result has no running distance to show, so a zero
                // distance is returned.
                if (value.Result != null)
                {
                    var outputText = new StringBuilder();
                    var resultTuples = new List<(string, string)>();

                    // Perimeter
                    var distance = value.Result.DistanceToDate;
                    // The perimeter is the running distance of the layer's Result rather than a
                    // value on the polygon result, taken as a magnitude.
                    var convertedDistance = GetDistanceString(Math.Abs(distance));
                    outputText.Append(convertedDistance);
                    resultTuples.Add((Strings.Localisation.Layer_Perimeter, convertedDistance));

                    // Area
                    if (value.Result.DisplayArea())
                    {
                        var convertedArea = GetAreaString(Math.Abs(polygon.Area));
                        outputText.Append(" (");
                        outputText.Append(convertedArea);
                        outputText.Append(")");
                        resultTuples.Add((Strings.Localisation.Layer_Area, convertedArea));
                    }

                    // Error
                    var convertedError = string.Empty;
                    // The start-finish error is appended only when the caller did not suppress it,
                    // the setting is on for this mode and LastLegPath is null; it goes into the
                    // text after " - " but not into the labelled pairs.
                    if (!suppressLastLineError && MeasurementModeOptionSettings.IsShowStartFinishErrorEnabled(value.Mode) && value.Result.LastLegPath == null)
                    {
                        convertedError = Units.LinearPercentageUnit.ConvertPlainText(value.Result.ErrorPercentage);
                        outputText.Append(" - ");
                        outputText.Append(convertedError);
                    }

                    return new BravodexTextConverterResult(outputText.ToString(), resultTuples);
                }
                else
                {
                    return new BravodexTextConverterResult(GetDistanceString(0));
                }
            default:
                // Output type-less sequences such as Draw2D, LengthStairCase, AreaStairCase
                if (value.Result != null && value.Mode is
                    MeasurementMode.Draw2D or
                    MeasurementMode.LengthStairCase or
                    MeasurementMode.AreaStairCase or
                    MeasurementMode.CircleStairCase)
                {
                    // Only the running distance is listed, under the perimeter label, even for the
                    // staircase area and circle modes; unlike polygons, the error here requires
                    // IsClosedShape rather than a null LastLegPath.
                    var distance = value.Result.DistanceToDate;
                    var resultTuples = new List<(string, string)>();
                    var convertedDistance = GetDistanceString(Math.Abs(distance));
                    resultTuples.Add((Strings.Localisation.Layer_Perimeter, convertedDistance));
                    var outputText = new StringBuilder();
                    outputText.Append(convertedDistance);

                    if (!suppressLastLineError && value.Result.IsClosedShape && MeasurementModeOptionSettings.IsShowStartFinishErrorEnabled(value.Mode))
                        outputText.Append($" - {Units.LinearPercentageUnit.ConvertPlainText(value.Result.ErrorPercentage)}");
                    return new BravodexTextConverterResult(outputText.ToString(), resultTuples);
                }
                else
                {
                    // Non-sequence modes, or a sequence with no Result, produce the shared empty
                    // result.
                    return _emptyConverterResult;
                }
        }
    }

    /// <summary>
    /// Isolates the unit suffix by removing the number-only text from the text with units, then
    /// strips trailing zeros from the number. Without a unit the fallback traces as: 2 gives "2.00"
    /// and "2.00m", suffix "m", trimmed number "2", result "2m"; 1.5 ends as "1.5m". Replace
    /// removes every occurrence of the number-only text, and whatever remains is taken as the
    /// suffix.
    /// </summary>
    public string GetScaleMarkerDistanceString(double distance, int? overrideUnit = null)
    {
        var unitId = overrideUnit ?? MeasuringUnitsSettings.LinearId;
        var unit = Units.FindLinearWithID(unitId);
        var withoutAdditionalUnit = unit?.Convert(distance) ?? $"{distance:0.00}";
        var additionalUnit = unit?.Convert(distance, true) ?? $"{distance:0.00}m";
        var convertedAdditionalUnit = additionalUnit.Replace(withoutAdditionalUnit, string.Empty);
        // Fractions are rewritten on the number part only, after the suffix has already been split
        // off using the unconverted texts.
        withoutAdditionalUnit = ConvertFractionsToSuperscriptAndSubscript(withoutAdditionalUnit);

        // Trimming only when a '.' is present keeps whole numbers such as "100" intact;
        // TrimEnd('.') then removes a point left bare, as in "2.".
        if (withoutAdditionalUnit.Contains('.'))
        {
            withoutAdditionalUnit = withoutAdditionalUnit.TrimEnd('0');
            withoutAdditionalUnit = withoutAdditionalUnit.TrimEnd('.');
        }


        return withoutAdditionalUnit + convertedAdditionalUnit;
    }

    /// <summary>
    /// Formats a signed linear distance with its unit text in the configured or overridden unit.
    /// With no unit found it logs and falls back to two decimals in metres, e.g. 1.234 becomes
    /// "1.23 m" with the current culture's decimal separator. forcePrefix adds "+" only to values
    /// above zero, so 0 stays unprefixed.
    /// </summary>
    public string GetDistanceString(double distance, bool forcePrefix = false, int? overrideUnit = null)
    {
        var unitId = overrideUnit ?? MeasuringUnitsSettings.LinearId;
        var unit = Units.FindLinearWithID(unitId);
        if (unit == null) Logger.Singleton.Error("BravodexResultToTextConverter", $"No unit found for FindLinearWithID using ID {unitId}");
        var result = unit?.Convert(distance, true) ?? $"{distance:0.00} m";

        result = ConvertFractionsToSuperscriptAndSubscript(result);

        if (forcePrefix && distance > 0)
            result = result.Insert(0, "+");

        return result;
    }

    /// <summary>
    /// Unlike distances, area takes no unit override and skips fraction conversion; the fallback is
    /// two decimals with m², e.g. 4 becomes "4.00 m²".
    /// </summary>
    public string GetAreaString(double area)
    {
        var unitId = MeasuringUnitsSettings.AreaId;
        var unit = Units.FindAreaWithID(unitId);
        if (unit == null)
        {
            Logger.Singleton.Error("BravodexResultToTextConverter", $"No unit found for FindAreaWithID using ID {unitId}");
            return string.Format("{0:0.00} m²", area);
        }
        var result = unit.Convert(area, true);

        return result;
    }

    /// <summary>
    /// Same pattern as GetAreaString for the configured volume unit, falling back to two decimals
    /// with m³.
    /// </summary>
    public string GetVolumeString(double volume)
    {
        var unitId = MeasuringUnitsSettings.VolumeId;
        var unit = Units.FindVolumeWithID(unitId);
        if (unit == null)
        {
            Logger.Singleton.Error("BravodexResultToTextConverter", $"No unit found for FindVolumeWithID using ID {unitId}");
            return string.Format("{0:0.00} m³", volume);
        }
        return unit.Convert(volume, true);
    }

    /// <summary>
    /// The fallback keeps at most one decimal: 12.34 gives "12.3°" and 12.0 gives "12°".
    /// </summary>
    public string GetAngleString(double angle)
    {
        var unitId = MeasuringUnitsSettings.AngleId;
        var unit = Units.FindAngleWithID(unitId);
        if (unit == null)
        {
            Logger.Singleton.Error("BravodexResultToTextConverter", $"No unit found for FindAngleWithID using ID {unitId}");
            return string.Format("{0:0.#}°", angle);
        }
        return unit.Convert(angle, true);
    }

    /// <summary>
    /// The text always shows the magnitude and the sign only picks the arrow: values above zero get
    /// the up arrow, zero or below the down arrow, e.g. -0.05 shows the down arrow with 0.05.
    /// </summary>
    public string GetHorizontalLevel(double vertical)
    {
        var verticalText = GetDistanceString(Math.Abs(vertical));
        return vertical > 0 ? "⬆️ " + verticalText : "⬇️ " + verticalText;
    }

    /// <summary>
    /// Same rule with right and left arrows: only values above zero point right, so 0 shows the
    /// left arrow.
    /// </summary>
    public string GetVerticalLevel(double horizontal)
    {
        var horizontalText = GetDistanceString(Math.Abs(horizontal));
        return horizontal > 0 ? "➡️ " + horizontalText : "⬅️ " + horizontalText;
    }

    /// <summary>
    /// Unlike the level helpers, zero counts as upward here (&gt;= 0). The unit converts the
    /// magnitude; without a unit the fallback prints one decimal and a percent sign, e.g. -3.2
    /// gives the down arrow with "3.2%".
    /// </summary>
    public string GetGradient(double gradient)
    {
        var gradientId = MeasuringUnitsSettings.GradientId;
        var unit = Units.FindGradientWithID(gradientId);
        if (unit == null)
        {
            Logger.Singleton.Error("BravodexResultToTextConverter", $"No unit found for FindGradientWithID using ID {gradientId}");
            return gradient >= 0 ? $"⬆️ {Math.Abs(gradient):0.0}%" : $"⬇️ {Math.Abs(gradient):0.0}%";
        }
        var absText = unit.Convert(Math.Abs(gradient), true);
        return gradient >= 0 ? "⬆️ " + absText : "⬇️ " + absText;
    }

    /// <summary>
    /// Vertical and horizontal distances drop the sign and carry a fixed two-way arrow, so no
    /// direction is shown.
    /// </summary>
    public string GetVerticalDistance(double vertical)
    {
        return "↕️ " + GetDistanceString(Math.Abs(vertical));
    }

    public string GetHorizontalDistance(double horizontal)
    {
        return "↔️ " + GetDistanceString(Math.Abs(horizontal));
    }

    /// <summary>
    /// Finds each number/number run, with optional decimal parts, and swaps in its
    /// superscript/subscript form; e.g. in "5 3/8 in" the match "3/8" is rewritten while "5" is
    /// untouched. Replace changes every copy of a matched text at once, so a repeated fraction is
    /// fully handled on its first match.
    /// </summary>
    private string ConvertFractionsToSuperscriptAndSubscript(string fractions)
    {
        string pattern = @"\d+(\.\d+)?\/\d+(\.\d+)?";
        var matches = System.Text.RegularExpressions.Regex.Matches(fractions, pattern);

        foreach (var match in matches)
        {
            string fractionText = match.ToString();
            string[] parts = fractionText.Split('/');

            // The pattern allows exactly one '/', so each match splits into two parts.
            if (parts.Length == 2)
            {
                string replacement = ConvertFraction(parts[0], parts[1]);

                fractions = fractions.Replace(fractionText, replacement);
            }
        }

        return fractions;
    }

    /// <summary>
    /// Maps each numerator digit through ConverterConstants.Superscript and each denominator digit
    /// through Subscript, indexed by digit value 0 to 9; characters that are not digits, such as a
    /// decimal point, are dropped, so "1.5" becomes the superscript forms of 1 and 5. A plain '/'
    /// joins the two halves.
    /// </summary>
    private string ConvertFraction(string numeratorString, string denominatorString)
    {
        var numeratorBuilder = string.Empty;
        var denominatorBuilder = string.Empty;

        // Convert the digits in the numerator to superscript and append them
        for (int i = 0; i < numeratorString.Length; i++)
        {
            if (int.TryParse(numeratorString[i].ToString(), out int digit))
            {
                numeratorBuilder += ConverterConstants.Superscript[digit];
            }
        }

        // Convert the digits in the denominator to subscript and append them
        for (int i = 0; i < denominatorString.Length; i++)
        {
            if (int.TryParse(denominatorString[i].ToString(), out int digit))
            {
                denominatorBuilder += ConverterConstants.Subscript[digit];
            }
        }

        return numeratorBuilder + '/' + denominatorBuilder;
    }
}
