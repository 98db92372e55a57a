/*
 * Holds the program's shared catalogue of measurement units for length, angle, area, volume and
 * gradient, and adds helpers that turn a fractional inch value into display text. Setup fills
 * every static list while holding a lock on ListLinearUnits. It must run before any id lookup or
 * shortcut such as MeterNoDecimals can return a unit; until then the lists are empty and those
 * lookups return null. Area and volume entries point back to linear entries through ComponentUnit,
 * so the linear list is built first inside Setup. The fraction helpers read the shared
 * UseUnicodeFractions flag to choose between Unicode glyphs and tagged or plain ASCII text. When
 * the rounded part is zero or a whole inch, they return the words held in ZERO and ONE instead of
 * a fraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalleVik
{
    /// <summary>
    /// Utility Collection. List of Linear, Area, Volume and Gradient Units. Helper Functions.
    /// Usage: Units.ListLinearUnits (List of Linear Units) etc.
    /// </summary>
    public static class Units
    {
        /// <summary>
        /// Conversion: Meters to Feet.
        /// </summary>
        public const float ConvertToFeet = 3.28084f; //1m=3.28084ft as per ISO Metric/Imperial conversion
        /// <summary>
        /// Conversion: Meters to Inch.
        /// </summary>
        public const float ConvertToInch = 39.37008f; //1m=39.37008 inch as per ISO Metric/Imperial conversion
        /// <summary>
        /// Conversion: Inch to Feet.
        /// </summary>
        public const float ConvertInch2Feet = 0.0833333f; //1 inch = 1/12 feet
        /// <summary>
        /// Conversion: Meters to Yard.
        /// </summary>
        public const float ConvertToYard = 1.0936133f; //1m=1.0936133 yard as per ISO Metric/Imperial conversion
        /// <summary>
        /// Meters-to-miles factor. In this file it appears only as the last slot of the two
        /// imperial dynamic units' Multipliers, where it scales a meter value to miles, e.g. 1609 m
        /// × 0.0006213712 ≈ 1.0 mi.
        /// </summary>
        public const float ConvertToMile = 0.0006213712f; //1m = 0.0006213712 mile as per ISO metric/imperial conversion
        /// <summary>
        /// Quarts per litre. The quart volume entries carry this value times 1000, because a cubic
        /// meter holds 1000 litres: 0.879877 × 1000 = 879.877 qt per m³.
        /// </summary>
        public const float ConvertLitreToQuart = 0.879877f;
        /// <summary>
        /// US gallons per litre. The gallon volume entries carry it times 1000 litres per cubic
        /// meter, giving 264.172 gal per m³.
        /// </summary>
        public const float ConvertLitreToGallonUS = 0.264172f;
        
        /// <summary>
        /// Sets if the units are displayed as inpute fractions or unicode symbolic fractions
        /// </summary>
        public static bool UseUnicodeFractions { get; set; } = false;
        /// <summary>
        /// If minimum value units should be used for rounding
        /// </summary>
        public static bool UseMinVal { get; set; } = false;
        /// <summary>
        /// Combined Linear Percentage Unit.
        /// </summary>
        public static UnitLinear LinearPercentageUnit;
        /// <summary>
        /// List of Linear Units.
        /// </summary>
        public static List<UnitLinear> ListLinearUnits = new List<UnitLinear>();
        /// <summary>
        /// List of Angle Units.
        /// </summary>
        public static List<UnitAngle> ListAngleUnits = new List<UnitAngle>();
        /// <summary>
        /// List of Area Units.
        /// </summary>
        public static List<UnitArea> ListAreaUnits = new List<UnitArea>();
        /// <summary>
        /// List of Volume Units.
        /// </summary>
        public static List<UnitVolume> ListVolumeUnits = new List<UnitVolume>();
        /// <summary>
        /// List of Gradient Units.
        /// </summary>
        public static List<UnitGradient> ListGradientUnits = new List<UnitGradient>();
        /// <summary>
        /// List of Linear Units that will be exported in DXF
        /// </summary>
        public static List<UnitLinear> ListExportUnits = new List<UnitLinear>();

        /// <summary>
        /// Get Linear Unit with Display meters, no decimals.
        /// </summary>
        /// <returns></returns>
        public static UnitLinear MeterNoDecimals()
        {
            // Returns the linear entry with id 1004, which Setup defines as meters with 0 digits
            // and rounding 1. List.Find returns null when Setup has not run yet or the id is
            // absent, so callers get null rather than an exception.
            return ListLinearUnits.Find(unit => unit.Id == 1004);
        }
        /// <summary>
        /// Get Linear Unit with Display meters, 1 decimal.
        /// </summary>
        /// <returns></returns>
        public static UnitLinear MeterOneDecimal()
        {
            // Id 1003 is the meter entry with 1 digit and rounding 0.1; the result is null before
            // Setup.
            return ListLinearUnits.Find(unit => unit.Id == 1003);
        }
        /// <summary>
        /// Get Linear Unit with Display feet, no decimals.
        /// </summary>
        /// <returns></returns>
        public static UnitLinear FeetNoDecimals()
        {
            // Id 3002 is the whole-foot entry (Multiplier ConvertToFeet, 0 digits); the result is
            // null before Setup.
            return ListLinearUnits.Find(unit => unit.Id == 3002);
        }
        /// <summary>
        /// Get Linear Unit with Display feet, 1 decimals.
        /// </summary>
        /// <returns></returns>
        public static UnitLinear FeetOneDecimal()
        {
            // Id 3001 is the foot entry with 1 digit and rounding 0.1; the result is null before
            // Setup.
            return ListLinearUnits.Find(unit => unit.Id == 3001);
        }
        /// <summary>
        /// Find Linear Unit with Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UnitLinear FindLinearWithID(int id)
        {
            // Linear scan of the linear list that returns the first entry whose Id matches, or
            // null. The ids that Setup adds to this list are distinct. The percentage unit is
            // stored only in LinearPercentageUnit and is never added to the list, so id 99999 is
            // never found here.
            return Units.ListLinearUnits.Find(unit => unit.Id == id);
        }
        /// <summary>
        /// Find Angle Unit with Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UnitAngle FindAngleWithID(int id)
        {
            // Same first-match scan over the angle list. Angle ids form their own space, so angle
            // 100 and gradient 100 are unrelated entries.
            return Units.ListAngleUnits.Find(unit => unit.Id == id);
        }
        /// <summary>
        /// Get Angle Unit with Decimal Degress, 1 decimal
        /// </summary>
        /// <returns></returns>
        public static UnitAngle FindDegreesOneDecimal()
        {
            // Id 100 is the decimal-degree angle with 1 digit; it returns null if Setup has not
            // filled the angle list.
            return FindAngleWithID(100);
        }
        /// <summary>
        /// Find Area Unit with Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UnitArea FindAreaWithID(int id)
        {
            // Area ids reuse numbers that also appear in the linear and volume lists (1000, 3000
            // and others), but only the area list is searched here, so there is no clash.
            return Units.ListAreaUnits.Find(unit => unit.Id == id);
        }
        /// <summary>
        /// Find Volume Unit with Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UnitVolume FindVolumeWithID(int id)
        {
            // Searches only the volume list. The volume ids 3021 and 3022 coincide with the yard
            // linear and area ids but refer to cubic yards here.
            return Units.ListVolumeUnits.Find(unit => unit.Id == id);
        }
        /// <summary>
        /// Find Gradient Unit with Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UnitGradient FindGradientWithID(int id)
        {
            // Searches only the gradient list; the result is null for an unknown id or before
            // Setup.
            return Units.ListGradientUnits.Find(unit => unit.Id == id);
        }
        /// <summary>
        /// Try to Match a string and return the unit Id
        /// Matching : units like ft/in mm m, not percentage, not angles
        /// </summary>
        /// <param name="unitStr"></param>
        /// <returns></returns>
        public static int MatchStringToId(string unitStr)
        {
            // The tests run in this order because "mm" and "cm" both contain "m". Testing "m"
            // first would map millimeters and centimeters to meters. Example: "cm" fails the first
            // test and returns 1100, the 0.1 cm entry.
            if (unitStr.Contains("mm")) return 1200;
            if (unitStr.Contains("cm")) return 1100;
            // Any remaining string that contains an "m" anywhere maps to 1002 (meters, 2 digits).
            // This also covers text such as "mi", so the feet and inch tests below run only for
            // strings with no "m".
            if (unitStr.Contains("m")) return 1002;
            // A prefix test, so "ft" must open the string. Text like " ft" with a leading space
            // does not match here and falls through to the 1002 default.
            if (unitStr.StartsWith("ft"))
            {
                // INCH is the double-quote mark. A string that starts with ft and also contains
                // that mark selects 5000, feet and inches at 1/16 inch. A plain "ft" or "ft/in"
                // without the mark gets 3000, decimal feet at 0.01.
                if (unitStr.Contains(INCH))
                {
                    return 5000;
                }
                return 3000;
            }
            // The same pattern applies to inches: with the double-quote mark the result is 5002,
            // fractional inches at 1/16; without it the result is 3100, decimal inches at 0.1.
            if (unitStr.StartsWith("in"))
            {
                if (unitStr.Contains(INCH))
                {
                    return 5002;
                }
                return 3100;
            }
            // The fallback for empty or unrecognised text is meters with 2 digits. A null argument
            // throws NullReferenceException at the first Contains call.
            return 1002;
        }
        /// <summary>
        /// Main setup function.
        /// Sets all Units with the right parameters.
        /// </summary>
        public static void Setup()
        {
            // The percentage unit is created outside the lock and is not added to ListLinearUnits,
            // so id lookups never return it. Every Setup call replaces it with a fresh object. It
            // sets ListForBothImperialAndMetric instead of IsMetric or IsImperial.
            LinearPercentageUnit = new UnitLinear
            {
                Id = 99999,
                IsHighPrecision = false,
                UserList = "0.1 %",
                Display = "%",
                Multiplier = 1.0f,
                IsImperial = false,
                ListForBothImperialAndMetric = true,
                IsSpecial = false,
                Digits = 1,
                Rounding = 0.1f
            };

            // The lock is taken on the linear list object itself and covers the rebuild of all
            // five lists and of ListExportUnits. Two concurrent Setup calls therefore cannot
            // interleave their Clear and Add steps.
            lock (ListLinearUnits)
            {
                // Clearing first makes Setup repeatable. A second call rebuilds the same entries
                // instead of appending duplicates behind the first ones, which Find would never
                // reach.
                ListLinearUnits.Clear();
                // Metric meter entries all use Multiplier 1, so a meter value is shown unchanged.
                // In every decimal entry, Digits matches Rounding (3 digits with 0.001) and
                // MinimumValue equals Rounding. High-precision entries name a LowerPrecisionId;
                // here it is 1002, the 2-digit meter entry.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1001,
                    IsHighPrecision = true,
                    LowerPrecisionId = 1002,
                    UserList = "0.001 m",
                    Display = "m",
                    Multiplier = 1.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 3,
                    Rounding = .001f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Meters,
                    MinimumValue = 0.001
                });
                // Standard 2-digit meter entry. It is the target of 1001's LowerPrecisionId and
                // the default id that MatchStringToId returns.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1002,
                    IsHighPrecision = false,
                    UserList = "0.01 m",
                    Display = "m",
                    Multiplier = 1.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 2,
                    Rounding = 0.01f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Meters,
                    MinimumValue = 0.01
                });
                // One-digit meter entry, also returned by MeterOneDecimal. The 0.1 m² area, 0.1 m³
                // volume and hectare entries use it as their component.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1003,
                    IsHighPrecision = false,
                    UserList = "0.1 m",
                    Display = "m",
                    Multiplier = 1.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 1,
                    Rounding = 0.1f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Meters,
                    MinimumValue = 0.1
                });
                // Whole-meter entry returned by MeterNoDecimals; the 1 m³ volume entry links to
                // it.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1004,
                    IsHighPrecision = false,
                    UserList = "1 m",
                    Display = "m",
                    Multiplier = 1.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 0,
                    Rounding = 1.0f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Meters,
                    MinimumValue = 1
                });
                // Centimeters: Multiplier 100 turns meters into centimeters, e.g. 1.234 m × 100 =
                // 123.4 cm, shown with 1 digit. The lower-precision step is 1101, the
                // whole-centimeter entry.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1100,
                    IsHighPrecision = true,
                    LowerPrecisionId = 1101,
                    UserList = "0.1 cm",
                    Display = "cm",
                    Multiplier = 100.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 1,
                    Rounding = 0.1f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Centimeters,
                    MinimumValue = 0.1
                });
                // Whole centimeters. This entry is the component for cm², cm³, ml and 1 l, and it
                // is the lower-precision step for both 1100 and 1200.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1101,
                    IsHighPrecision = false,
                    UserList = "1 cm",
                    Display = "cm",
                    Multiplier = 100.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 0,
                    Rounding = 1.0f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Centimeters,
                    MinimumValue = 1
                });
                // Millimeters use Multiplier 1000, e.g. 0.0456 m × 1000 = 45.6 mm, which rounds to
                // 46 at 0 digits. Its LowerPrecisionId points to the whole-centimeter entry 1101.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 1200,
                    IsHighPrecision = true,
                    LowerPrecisionId = 1101,
                    UserList = "1 mm",
                    Display = "mm",
                    Multiplier = 1000.0f,
                    IsImperial = false,
                    IsMetric = true,
                    IsSpecial = false,
                    Digits = 0,
                    Rounding = 1.0f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Millimeters,
                    MinimumValue = 1
                });
                // Decimal feet: the Multiplier is the meters-to-feet constant, so 2 m × 3.28084 ≈
                // 6.56 ft at 2 digits. MatchStringToId returns this id for text that starts with
                // ft and has no inch mark.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3000,
                    IsHighPrecision = true,
                    LowerPrecisionId = 3001,
                    UserList = "0.01 ft",
                    Display = "ft",
                    Multiplier = ConvertToFeet,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 2,
                    Rounding = 0.01f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 0.01
                });
                // Feet at 0.1; this is the FeetOneDecimal target and the lower-precision step of
                // 3000.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3001,
                    IsHighPrecision = false,
                    UserList = "0.1 ft",
                    Display = "ft",
                    Multiplier = ConvertToFeet,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 1,
                    Rounding = 0.1f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 0.1
                });
                // Whole feet; this is the FeetNoDecimals target and the component of the 1 ft² and
                // 1 ft³ entries.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3002,
                    IsHighPrecision = false,
                    UserList = "1 ft",
                    Display = "ft",
                    Multiplier = ConvertToFeet,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 0,
                    Rounding = 1.0f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 1
                });
                // Decimal inches: 0.1 m × 39.37008 ≈ 3.9 in at 1 digit. It steps down to the
                // half-inch entry 3101.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3100,
                    IsHighPrecision = true,
                    LowerPrecisionId = 3101,
                    UserList = "0.1 in",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 1,
                    Rounding = 0.1f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 0.1
                });
                // Rounding and MinimumValue are 0.5 here while Digits stays 1. It is the one entry
                // in the linear list whose Rounding is not a power of ten.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3101,
                    IsHighPrecision = false,
                    UserList = "0.5 in",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 1,
                    Rounding = 0.5f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 0.5
                });
                // Whole inches. The 1 in², 1 in³, 1 qt and 1 gal entries use it as their
                // component.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3102,
                    IsHighPrecision = false,
                    UserList = "1 in",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 0,
                    Rounding = 1.0f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 1
                });
                // Feet-and-inches entry. Unlike the decimal entries, it sets SpecialMode and
                // FracDenom instead of Digits and Rounding. Its Multiplier is the meters-to-inch
                // factor, so a meter value is first turned into inches. MinimumValue 0.0625 equals
                // 1/16, the FracDenom step. DXF output is tagged as feet, and UseForExport is not
                // set here.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5000,
                    IsHighPrecision = true,
                    LowerPrecisionId = 5001,
                    UserList = "0' 0 ¹/₁₆\" (ft/in)",
                    Display = "ft/in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.FeetInches,
                    FracDenom = 16,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 0.0625
                });
                // Half-inch feet-and-inches variant: FracDenom 2 and MinimumValue 0.5 = 1/2.
                // Several high-precision feet-and-inches entries step down to it.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5001,
                    IsHighPrecision = false,
                    UserList = "0' 0 ½\" (ft/in)",
                    Display = "ft/in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.FeetInches,
                    FracDenom = 2,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 0.5
                });
                // Inches-only fraction mode at 1/16, the id that MatchStringToId gives for "in"
                // text with an inch mark. Its lower precision is 5003, the half-inch variant of
                // the same mode.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5002,
                    IsHighPrecision = true,
                    LowerPrecisionId = 5003,
                    UserList = "0 ¹/₁₆\" (in)",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.Inches,
                    FracDenom = 16,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 0.0625
                });
                // Half-inch target for 5002, 5004 and 5005. FracDenom 2 matches MinimumValue 0.5.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5003,
                    IsHighPrecision = false,
                    UserList = "0 ½\" (in)",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.Inches,
                    FracDenom = 2,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 0.5
                });
                // Eighth-inch fractions. MinimumValue is 1/FracDenom = 0.125, and the entry falls
                // back to the half-inch entry 5003.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5004,
                    IsHighPrecision = true,
                    LowerPrecisionId = 5003,
                    UserList = "0 ¹/₈\" (in)",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.Inches,
                    FracDenom = 8,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 0.125
                });
                // Quarter-inch fractions: 1/4 = 0.25 as MinimumValue, also falling back to 5003.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5005,
                    IsHighPrecision = true,
                    LowerPrecisionId = 5003,
                    UserList = "0 ¹/₄\" (in)",
                    Display = "in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.Inches,
                    FracDenom = 4,
                    DXFLengthUnit = DXFLengthUnit.Inches,
                    MinimumValue = 0.25
                });
                // FracDenom 0 with MinimumValue 1 is the whole-inch feet-and-inches mode. No
                // LowerPrecisionId is set, which matches IsHighPrecision false.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5010,
                    IsHighPrecision = false,
                    UserList = "0' 1\" (ft/in)",
                    Display = "ft/in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.FeetInches,
                    FracDenom = 0,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 1
                });
                // Feet-and-inches at 1/8 inch (MinimumValue 0.125). It steps down to 5001, the
                // half-inch feet-and-inches entry.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5011,
                    IsHighPrecision = true,
                    LowerPrecisionId = 5001,
                    UserList = "0' 0 ¹/₈\" (in)",
                    Display = "ft/in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.FeetInches,
                    FracDenom = 8,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 0.125
                });
                // Feet-and-inches at 1/4 inch (MinimumValue 0.25), also stepping down to 5001.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 5012,
                    IsHighPrecision = true,
                    LowerPrecisionId = 5001,
                    UserList = "0' 0 ¹/₄\" (in)",
                    Display = "ft/in",
                    Multiplier = ConvertToInch,
                    IsImperial = true,
                    IsSpecial = true,
                    SpecialMode = UnitLinear.SpecialsEnum.FeetInches,
                    FracDenom = 4,
                    DXFLengthUnit = DXFLengthUnit.Feet,
                    MinimumValue = 0.25
                });
                // Decimal yards: 0.5 m × 1.0936133 ≈ 0.55 yd at 1 digit. The yd² and yd³ entries,
                // and the acre entry, link to it.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3021,
                    IsHighPrecision = false,
                    UserList = "0.1 yd",
                    Display = "yd",
                    Multiplier = ConvertToYard,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 1,
                    Rounding = 0.1f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Yards,
                    MinimumValue = 0.1
                });
                // Whole yards with the same yard factor. It is the component of the 1 yd² and 1
                // yd³ entries.
                ListLinearUnits.Add(new UnitLinear()
                {
                    Id = 3022,
                    IsHighPrecision = false,
                    UserList = "1 yd",
                    Display = "yd",
                    Multiplier = ConvertToYard,
                    IsImperial = true,
                    IsSpecial = false,
                    Digits = 0,
                    Rounding = 1.0f,
                    UseForExport = true,
                    DXFLengthUnit = DXFLengthUnit.Yards,
                    MinimumValue = 1
                });
                // Dynamic metric unit. Instead of a single Multiplier it carries parallel arrays:
                // slot i pairs Multipliers[i], DisplayUnits[i], Roundings[i] and MaxDigits[i], so
                // the four arrays must stay the same length and in the same order. BaseIdx 2
                // points at the "m" slot, which matches Display. Example: 1 m reads as 1000 mm,
                // 100 cm, 1 m or 0.001 km depending on the slot. No Multiplier, Rounding or
                // MinimumValue is set on this entry.
                ListLinearUnits.Add(new UnitDynamicLinear(){ 
                    Id = 10000,
                    IsHighPrecision = true,
                    IsImperial = false,
                    IsMetric = true,
                    UserList = "1.000 metric",
                    Display = "m",
                    Multipliers = new float[]{ 1000.0f, 100.0f, 1.0f, 0.001f },
                    DisplayUnits = new string[] { "mm", "cm", "m", "km" },
                    Roundings = new float[] {  1.0f, 1f, 1f, 1f },
                    MaxDigits = new int[] { 0, 1, 3, 6 },
                    DXFLengthUnit = DXFLengthUnit.Meters,                    
                    BaseIdx = 2,
                    Digits = 4
                });
                // Same layout with three slots. Because "mm" is dropped, every index shifts down
                // by one and BaseIdx 1 is now the "m" slot.
                ListLinearUnits.Add(new UnitDynamicLinear(){ 
                    Id = 10001,
                    IsHighPrecision = true,
                    IsImperial = false,
                    IsMetric = true,
                    UserList = "1.00 metric",
                    Display = "m",
                    Multipliers = new float[]{ 100.0f, 1.0f, 0.001f },
                    DisplayUnits = new string[] { "cm", "m", "km" },
                    Roundings = new float[] {  1.0f, 1f, 1f },
                    MaxDigits = new int[] { 0, 3, 6 },
                    DXFLengthUnit = DXFLengthUnit.Meters,                    
                    BaseIdx = 1,
                    Digits = 3
                });
                // Imperial dynamic unit built from this file's conversion constants. BaseIdx 1 is
                // the "ft" slot, matching Display. One meter maps to about 39.37 in, 3.28 ft, 1.09
                // yd or 0.00062 mi across the slots.
                ListLinearUnits.Add(new UnitDynamicLinear(){ 
                    Id = 10101,
                    IsHighPrecision = true,
                    IsImperial = true,
                    UserList = "1.00 imperial",
                    Display = "ft",
                    Multipliers = new float[]{ Units.ConvertToInch, Units.ConvertToFeet, Units.ConvertToYard, Units.ConvertToMile },
                    DisplayUnits = new string[] { "in", "ft", "yd", "mi" },
                    Roundings = new float[] {  1.0f, 1f, 1f, 1f },
                    MaxDigits = new int[] { 1, 2, 2, 6 },
                    DXFLengthUnit = DXFLengthUnit.Feet,                    
                    BaseIdx = 1,
                    Digits = 3
                });
                // Coarser imperial variant: the inch slot rounds to 0.5 and MaxDigits drop to 1,
                // 1, 1, 2. The multipliers, units and BaseIdx are the same as in 10101.
                ListLinearUnits.Add(new UnitDynamicLinear(){ 
                    Id = 10102,
                    IsHighPrecision = true,
                    IsImperial= true,
                    UserList = "1.0 imperial",
                    Display = "ft",
                    Multipliers = new float[]{ Units.ConvertToInch,  Units.ConvertToFeet,  Units.ConvertToYard,  Units.ConvertToMile },
                    DisplayUnits = new string[] { "in", "ft", "yd", "mi" },
                    Roundings = new float[] {  0.5f, 1f, 1f, 1f },
                    MaxDigits = new int[] { 1, 1, 1, 2 },
                    DXFLengthUnit = DXFLengthUnit.Feet,                    
                    BaseIdx = 1,
                    Digits = 3
                });

                // Angles are held in degrees: both degree entries use Multiplier 1. The angle list
                // is rebuilt inside the same lock as the linear list.
                ListAngleUnits.Clear();
                ListAngleUnits.Add(new UnitAngle()
                {
                    Id = 100,
                    IsHighPrecision = true,
                    LowerPrecisionId = 101,
                    UserList = "0.1°",
                    Display = "°",
                    Multiplier = 1.0f,
                    Digits = 1,
                    Rounding = .1f,
                    DXFAngleUnit = DXFAngleUnit.DecimalDegress,
                    ListForBothImperialAndMetric = true
                });
                ListAngleUnits.Add(new UnitAngle()
                {
                    Id = 101,
                    IsHighPrecision = false,
                    UserList = "1°",
                    Display = "°",
                    Multiplier = 1.0f,
                    Digits = 0,
                    Rounding = 1.0f,
                    DXFAngleUnit = DXFAngleUnit.DecimalDegress,
                    ListForBothImperialAndMetric = true
                });
                // Radian entries use 0.017453292, which is π/180, so 90° × 0.017453292 ≈ 1.571
                // rad, shown with 3 digits.
                ListAngleUnits.Add(new UnitAngle()
                {
                    Id = 200,
                    IsHighPrecision = true,
                    LowerPrecisionId = 201,
                    UserList = "0.001 rad",
                    Display = "rad",
                    Multiplier = 0.017453292f,
                    Digits = 3,
                    Rounding = .001f,
                    DXFAngleUnit = DXFAngleUnit.Rad,
                    ListForBothImperialAndMetric = true
                });
                // Radians at 2 digits, the lower-precision step of entry 200; they are exported
                // under DXFAngleUnit.Rad.
                ListAngleUnits.Add(new UnitAngle()
                {
                    Id = 201,
                    IsHighPrecision = false,
                    UserList = "0.01 rad",
                    Display = "rad",
                    Multiplier = 0.017453292f,
                    Digits = 2,
                    Rounding = .01f,
                    DXFAngleUnit = DXFAngleUnit.Rad,
                    ListForBothImperialAndMetric = true
                });

                // Area entries have no DXF unit. Each links a ComponentUnit looked up in the
                // linear list that was just filled; a missing id would leave ComponentUnit null,
                // so the linear entries must be added before this point. Square meters use
                // Multiplier 1.
                ListAreaUnits.Clear();
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 1000,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 0.001f,
                    Digits = 3,
                    UserList = "0.001 m²",
                    Display = "m²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1001),
                    IsMetric = true
                });
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 1001,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 0.01f,
                    Digits = 2,
                    UserList = "0.01 m²",
                    Display = "m²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1002),
                    IsMetric = true
                });
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 1002,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 m²",
                    Display = "m²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1003),
                    IsMetric = true
                });
                // Square centimeters: 100² = 10000 cm² per m², so 0.5 m² reads as 5000 cm².
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 1100,
                    IsHighPrecision = false,
                    Multiplier = 10000.0f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 cm²",
                    Display = "cm²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1100),
                    IsMetric = true
                });
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 1101,
                    IsHighPrecision = false,
                    Multiplier = 10000.0f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 cm²",
                    Display = "cm²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101),
                    IsMetric = true
                });
                // Hectares: 1 m² × 0.0001 = 0.0001 ha, so 10000 m² make one hectare. Its component
                // is the 0.1 m linear entry.
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 1201,
                    IsHighPrecision = false,
                    Multiplier = 0.0001f,
                    Rounding = 0.01f,
                    Digits = 2,
                    UserList = "0.01 ha",
                    Display = "ha",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1003),
                    IsMetric = true
                });
                // 10.76391 ≈ 3.28084², the square of the meters-to-feet factor, so 10 m² ≈ 107.64
                // ft². Imperial area entries set IsImperial and leave IsMetric unset.
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3000,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 10.76391f,
                    Rounding = 0.01f,
                    Digits = 2,
                    UserList = "0.01 ft²",
                    Display = "ft²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3000)
                });
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3001,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 10.76391f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 ft²",
                    Display = "ft²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3001)
                });
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3002,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 10.76391f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 ft²",
                    Display = "ft²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3002)
                });
                // 1550.0032 ≈ 39.37008², the number of square inches in a square meter.
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3100,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 1550.0032f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 in²",
                    Display = "in²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100)
                });
                // The 1 in² entry links the whole-inch linear entry 3102. Linear id 3101 is the
                // half-inch entry, so the two ids do not line up here.
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3101,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 1550.0032f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 in²",
                    Display = "in²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102)
                });
                // 1.19599 ≈ 1.0936133², the number of square yards in a square meter.
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3021,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 1.19599f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 yd²",
                    Display = "yd²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3021)
                });
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3022,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 1.19599f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 yd²",
                    Display = "yd²",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3022)
                });
                // Acres per square meter: 4046.86 m² × 0.00024710517 ≈ 1 ac. Display is "ac", and
                // the component is the 0.1 yd linear entry.
                ListAreaUnits.Add(new UnitArea()
                {
                    Id = 3201,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 0.00024710517f,
                    Rounding = 0.01f,
                    Digits = 2,
                    UserList = "0.01 acre",
                    Display = "ac",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3021)
                });

                // Volume entries follow the area pattern and also carry a MinimumValue equal to
                // their Rounding. Cubic meters use Multiplier 1.
                ListVolumeUnits.Clear();
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 1000,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 0.001f,
                    Digits = 3,
                    UserList = "0.001 m³ (CBM)",
                    Display = "m³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1001),
                    IsMetric = true,
                    MinimumValue = 0.001
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 1001,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 0.01f,
                    Digits = 2,
                    UserList = "0.01 m³ (CBM)",
                    Display = "m³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1002),
                    IsMetric = true,
                    MinimumValue = 0.01
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 1002,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 m³ (CBM)",
                    Display = "m³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1003),
                    IsMetric = true,
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 1003,
                    IsHighPrecision = false,
                    Multiplier = 1.0f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 m³ (CBM)",
                    Display = "m³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1004),
                    IsMetric = true,
                    MinimumValue = 1
                });
                // 100³ = 1,000,000 cm³ per m³, so 0.002 m³ reads as 2000 cm³.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 1100,
                    IsHighPrecision = false,
                    Multiplier = 1000000.0f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 cm³",
                    Display = "cm³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101),
                    IsMetric = true,
                    MinimumValue = 1
                });
                // 35.314667 ≈ 3.28084³, the number of cubic feet in a cubic meter: 2 m³ ≈ 70.63
                // ft³.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3000,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 35.314667f,
                    Rounding = 0.01f,
                    Digits = 2,
                    UserList = "0.01 ft³",
                    Display = "ft³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3000),
                    MinimumValue = 0.01
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3001,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 35.314667f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 ft³",
                    Display = "ft³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3001),
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3002,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 35.314667f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 ft³",
                    Display = "ft³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3002),
                    MinimumValue = 1
                });
                // 61023.746 ≈ 39.37008³, the number of cubic inches in a cubic meter.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3100,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 61023.746f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 in³",
                    Display = "in³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100),
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3101,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 61023.746f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 in³",
                    Display = "in³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102),
                    MinimumValue = 1
                });
                // Milliliters share the cm³ factor of 1,000,000 per m³ and the same
                // whole-centimeter component.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4000,
                    IsHighPrecision = false,
                    Multiplier = 1000000.0f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 ml",
                    Display = "ml",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101),
                    IsMetric = true,
                    MinimumValue = 1
                });
                // Litres: 1000 per m³, so 0.25 m³ × 1000 = 250 l. The 0.1 l entry links the 0.1 cm
                // linear entry.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4101,
                    IsHighPrecision = false,
                    Multiplier = 1000.0f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 l",
                    Display = "l",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1100),
                    IsMetric = true,
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4102,
                    IsHighPrecision = false,
                    Multiplier = 1000.0f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 l",
                    Display = "l",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 1101),
                    IsMetric = true,
                    MinimumValue = 1
                });
                // 879.87695 equals ConvertLitreToQuart × 1000 (quarts per m³), written here as a
                // literal instead of through the constant.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4501,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 879.87695f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 qt",
                    Display = "qt",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100),
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4502,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 879.87695f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 qt",
                    Display = "qt",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102),
                    MinimumValue = 1
                });
                // 264.172 = ConvertLitreToGallonUS × 1000, so 0.5 m³ × 264.172 ≈ 132.1 gal.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4601,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 264.172f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 gal (us)",
                    Display = "gal",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3100),
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 4602,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 264.172f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 gal (us)",
                    Display = "gal",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3102),
                    MinimumValue = 1
                });
                // 1.3079505 ≈ 1.0936133³, the number of cubic yards in a cubic meter.
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3021,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 1.3079505f,
                    Rounding = 0.1f,
                    Digits = 1,
                    UserList = "0.1 yd³",
                    Display = "yd³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3021),
                    MinimumValue = 0.1
                });
                ListVolumeUnits.Add(new UnitVolume()
                {
                    Id = 3022,
                    IsImperial = true,
                    IsHighPrecision = false,
                    Multiplier = 1.3079505f,
                    Rounding = 1.0f,
                    Digits = 0,
                    UserList = "1 yd³",
                    Display = "yd³",
                    ComponentUnit = ListLinearUnits.Find(unit => unit.Id == 3022),
                    MinimumValue = 1
                });

                // Gradients are held in percent: the % entry has Multiplier 1 and the other
                // decimal entries scale from it.
                ListGradientUnits.Clear();
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 100,
                    IsHighPrecision = false,
                    UserList = "0.1%",
                    Display = "%",
                    Multiplier = 1.0f,
                    Digits = 1,
                    Rounding = 0.1f,
                    ListForBothImperialAndMetric = true
                });
                // 0.01 turns percent into rise per run: 5 % × 0.01 = 0.05 m/m.
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 200,
                    IsHighPrecision = false,
                    UserList = "0.01 m/m",
                    Display = "m/m",
                    Multiplier = 0.01f,
                    Digits = 2,
                    Rounding = 0.01f,
                    IsMetric = true
                });
                // Each percent is 10 mm of rise per meter: 5 % × 10 = 50 mm/m.
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 201,
                    IsHighPrecision = false,
                    UserList = "1 mm/m",
                    Display = "mm/m",
                    Multiplier = 10.0f,
                    Digits = 0,
                    Rounding = 1.0f,
                    IsMetric = true
                });
                // Each percent is 0.12 in of rise per foot, since 12 in × 0.01 = 0.12; so 5 %
                // gives 0.6 in/ft.
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 300,
                    IsImperial = true,
                    IsHighPrecision = false,
                    UserList = "0.1 in/ft",
                    Display = "in/ft",
                    Multiplier = 0.12f,
                    Digits = 1,
                    Rounding = 0.1f
                });
                // The 1:X entries are special modes with Multiplier 1 and an empty Display.
                // Entries 500 and 501 differ only in Id, UserList, Digits and Rounding.
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 500,
                    IsHighPrecision = false,
                    UserList = "1:0.X",
                    Display = "",
                    Multiplier = 1f,
                    IsSpecial = true,
                    SpecialMode = UnitGradient.SpecialsEnum.OneInX,
                    Digits = 1,
                    Rounding = 0.1f,
                    ListForBothImperialAndMetric = true
                });
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 501,
                    IsHighPrecision = false,
                    UserList = "1:X",
                    Display = "",
                    Multiplier = 1f,
                    IsSpecial = true,
                    SpecialMode = UnitGradient.SpecialsEnum.OneInX,
                    Digits = 0,
                    Rounding = 1.0f,
                    ListForBothImperialAndMetric = true
                });
                // The degree gradient sets no Multiplier and is marked only by SpecialMode
                // Degrees. It is listed for both imperial and metric.
                ListGradientUnits.Add(new UnitGradient()
                {
                    Id = 1000,
                    IsHighPrecision = false,
                    UserList = "0.1°",
                    Display = "°",
                    IsSpecial = true,
                    SpecialMode = UnitGradient.SpecialsEnum.Degrees,
                    Digits = 1,
                    Rounding = 0.1f,
                    ListForBothImperialAndMetric = true
                });

                // FindAll builds a new list, so the field is replaced rather than cleared, and any
                // code holding the previous list keeps the old entries. In Setup, UseForExport is
                // set to true only on the decimal metric, feet, inch and yard entries.
                ListExportUnits = ListLinearUnits.FindAll(item => item.UseForExport);
            }
        }

        #region Utility functions to help with the unit conversions
        /*decimal to fraction converting functions*/

        //getting in inches need for Fn
        internal static string ZERO = "zero";
        /// <summary>
        /// ZERO and ONE are the sentinel words that the fraction helpers return in place of a
        /// fraction when the rounded part is nothing or a whole inch, so callers can compare
        /// against these fields.
        /// </summary>
        internal static string ONE = "one";
        internal static string SPACE = " ";
        /// <summary>
        /// The inch mark appended to every fraction string. MatchStringToId also searches for it to
        /// choose the fractional-inch unit ids.
        /// </summary>
        internal static string INCH = "\"";
        internal static string ZERO_DIG = "0";
        internal static string DOT = ".";
        /// <summary>
        /// The ASCII fraction texts used by the PlainText halves and quarters helpers when Unicode
        /// fractions are off.
        /// </summary>
        internal static string QUARTER = "1/4";
        internal static string HALF = "1/2";
        internal static string THREEQUARTER = "3/4";
        /// <summary>
        /// The three tag pieces wrap the numerator in sup and the denominator in sub inside small.
        /// For 3/8 they produce
        /// &lt;small&gt;&lt;sup&gt;3&lt;/sup&gt;/&lt;sub&gt;8&lt;/sub&gt;&lt;/small&gt;, followed
        /// by the inch mark.
        /// </summary>
        internal static string TAG_SMALLSUP = "<small><sup>";
        internal static string TAG_SUPSUB = "</sup>/<sub>";
        internal static string TAG_SUBSMALL = "</sub></small>";
        /// <summary>
        /// Joined directly, these two pieces give "{0:0}"; anything inserted between them extends
        /// the custom numeric pattern inside the format item.
        /// </summary>
        internal static string FORMAT_OPEN = "{0:0";
        internal static string FORMAT_CLOSE = "}";

        /// <summary>
        /// Rounds the fractional inch part to the nearest half. Below 0.25 it returns ZERO, below
        /// 0.75 a half, and otherwise ONE. Abs makes the sign irrelevant, so -0.6 and 0.6 both give
        /// a half.
        /// </summary>
        public static string DecimalToFractionHalves(double value)
        {
            double toInch = Math.Abs(value);

            string fracPart = string.Empty;

            if (toInch < 0.25) { fracPart = ZERO; }
            else if (toInch < 0.75)
            {
                if (UseUnicodeFractions)
                {
                    // The Unicode form has no leading space and already includes the inch mark.
                    // The tagged form below starts with SPACE.
                    fracPart = "½\"";
                }
                else
                {
                    fracPart = SPACE + TAG_SMALLSUP + "1" + TAG_SUPSUB + "2" + TAG_SUBSMALL + INCH;
                }
            }
            else { fracPart = ONE; }

            return fracPart;
        }

        /// <summary>
        /// Rounds to the nearest quarter by testing the midpoints 0.125, 0.375, 0.625 and 0.875.
        /// For example, 0.4 falls below 0.625 and gives a half, and 0.9 gives ONE. The tests are
        /// strict less-than, so exactly 0.375 moves up to a half.
        /// </summary>
        public static string DecimalToFractionQuarters(double value)
        {
            double toInch = Math.Abs(value);

            string fracPart = string.Empty;

            // Magnitudes under one eighth are closer to 0 than to 1/4, so they become ZERO.
            if (toInch < 0.125) { fracPart = ZERO; }
            else if (toInch < 0.25 + 0.125)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "¼\"";
                }
                else
                {
                    fracPart = SPACE + TAG_SMALLSUP + "1" + TAG_SUPSUB + "4" + TAG_SUBSMALL + INCH;
                }
            }
            else if (toInch < 0.5 + 0.125)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "½\"";
                }
                else
                {
                    fracPart = SPACE + TAG_SMALLSUP + "1" + TAG_SUPSUB + "2" + TAG_SUBSMALL + INCH;
                }
            }
            else if (toInch < 0.75 + 0.125)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "¾\"";
                }
                else
                {
                    fracPart = SPACE + TAG_SMALLSUP + "3" + TAG_SUPSUB + "4" + TAG_SUBSMALL + INCH;
                }
            }
            else { fracPart = ONE; }

            return fracPart;
        }

        //getting in 1/8 need for Fn
        public static string DecimalToFractionEighths(double value)
        {
            // Unlike the halves and quarters helpers, the value keeps its sign here. Scaling by 8
            // and rounding away from zero picks the nearest eighth: 0.3 × 8 = 2.4 → 2, and 0.3125
            // × 8 = 2.5 → 3.
            double fracRounded = value * 8f;
            fracRounded = Math.Round(fracRounded, 0, MidpointRounding.AwayFromZero);

            //reduce the fraction
            int denominator = 8;
            // Halves the numerator and denominator while both are even: 6/8 → 3/4, 4/8 → 2/4 →
            // 1/2, and 8/8 → 1/1. A zero numerator stays even, so 0/8 runs down to 0/1 and stops
            // only when the denominator turns odd.
            while (fracRounded % 2 == 0 && denominator % 2 == 0)
            {
                fracRounded /= 2;
                denominator /= 2;
            }

            // Starts empty; one of the two branches below always assigns it.
            string fraction = string.Empty;
            if (UseUnicodeFractions)
            {
                // The Unicode form puts the fraction slash (U+2044) between a superscript
                // numerator and a subscript denominator. The cast truncates the double, which
                // already holds a whole number after rounding.
                fraction = ConvertNumberToSuperscript((int)fracRounded) + "⁄" + ConvertNumberToSubscript(denominator) + INCH;
            }
            else
            {
                // Tagged form for rich text, e.g. 0.375 gives a leading space, then 3 in sup and 8
                // in sub, then the inch mark.
                fraction = SPACE + TAG_SMALLSUP + fracRounded.ToString() + TAG_SUPSUB + denominator.ToString() + TAG_SUBSMALL + INCH;
            }

            // A whole-inch result replaces the built string with ONE: 0.95 × 8 = 7.6 → 8 → 1/1.
            if (fracRounded == 1 && denominator == 1)
            {
                fraction = ONE;
            }

            // Checked last, so a zero numerator always yields ZERO: 0.05 × 8 = 0.4 → 0.
            if (fracRounded == 0)
            {
                fraction = ZERO;
            }

            return fraction;
        }

        //getting in 1/16 need for Fn
        public static string DecimalToFraction(double value)
        {
            // Taken from www.tek-tips.com/faqs.cfm?fid=3758
            // Denominator: 16, fraction accuracy 1/16''

            //converting decimal inch part to sixteenths
            double fracRounded = value * 16f;
            // Sixteenths: 0.3 × 16 = 4.8 → 5, which stays 5/16, while 0.47 × 16 = 7.52 → 8, which
            // reduces to 1/2.
            fracRounded = Math.Round(fracRounded, 0, MidpointRounding.AwayFromZero);

            //reduce the fraction
            int denominator = 16;
            // After reduction the denominator is 16, 8, 4, 2 or 1 with an odd numerator, or the
            // result is 0/1 when the numerator is zero.
            while (fracRounded % 2 == 0 && denominator % 2 == 0)
            {
                fracRounded /= 2;
                denominator /= 2;
            }

            string fraction = string.Empty;
            if (UseUnicodeFractions)
            {
                // For inputs from 0 to 1 the reduced numerator stays within 0–15, and the
                // denominator is 1, 2, 4, 8 or 16, all covered by the glyph tables.
                fraction = ConvertNumberToSuperscript((int)fracRounded) + "⁄" + ConvertNumberToSubscript(denominator) + INCH;
            }
            else
            {
                //needed for pdf to show it properly
                fraction = SPACE + TAG_SMALLSUP + fracRounded.ToString() + TAG_SUPSUB + denominator.ToString() + TAG_SUBSMALL + INCH;
            }

            // A value that rounds to 16/16 reduces to 1/1 and is reported as ONE, e.g. 0.98 × 16 =
            // 15.68 → 16.
            if (fracRounded == 1 && denominator == 1)
            {
                fraction = ONE;
            }

            // Values under 1/32 round to 0 sixteenths and are reported as ZERO, overriding
            // anything built above.
            if (fracRounded == 0)
            {
                fraction = ZERO;
            }

            return fraction;
        }

        /****PLAIN TEXT ******/

        //getting in inches need for Fn
        public static string DecimalToFractionHalvesPlainText(double value)
        {
            // Plain-text twin of DecimalToFractionHalves, with the same 0.25 and 0.75 cut points.
            // Without Unicode it returns a space, 1/2 and the inch mark instead of tagged markup.
            double toInch = Math.Abs(value);

            string fracPart = string.Empty;

            if (toInch < 0.25) { fracPart = ZERO; }
            else if (toInch < 0.75)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "½\"";
                }
                else
                {
                    fracPart = SPACE + HALF + INCH;
                }
            }
            else { fracPart = ONE; }

            return fracPart;
        }

        /// <summary>
        /// Same cut points as the tagged quarters helper, written as 0.125 + 0.25 = 0.375, 0.375 +
        /// 0.25 = 0.625 and 0.625 + 0.25 = 0.875.
        /// </summary>
        public static string DecimalToFractionQuartersPlainText(double value)
        {
            double toInch = Math.Abs(value);

            string fracPart = string.Empty;

            if (toInch < 0.125) { fracPart = ZERO; }
            else if (toInch < 0.125 + 0.25)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "¼\"";
                }
                else
                {
                    // Plain ASCII quarter, e.g. 0.2 gives a space, 1/4 and the inch mark.
                    fracPart = SPACE + QUARTER + INCH;
                }
            }
            else if (toInch < 0.375 + 0.25)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "½\"";
                }
                else
                {
                    fracPart = SPACE + HALF + INCH;
                }
            }
            else if (toInch < 0.625 + 0.25)
            {
                if (UseUnicodeFractions)
                {
                    fracPart = "¾\"";
                }
                else
                {
                    fracPart = SPACE + THREEQUARTER + INCH;
                }
            }
            else { fracPart = ONE; }

            return fracPart;
        }

        //getting in 1/8 need for Fn
        public static string DecimalToFractionEighthsPlainText(double value)
        {

            // Same eighths rounding and reduction as DecimalToFractionEighths. Only the
            // non-Unicode text differs: 0.375 gives a space, 3/8 and the inch mark.
            double fracRounded = value * 8f;
            fracRounded = Math.Round(fracRounded, 0, MidpointRounding.AwayFromZero);

            //reduce the fraction
            int denominator = 8;
            // The reduction stops as soon as either number is odd, so 2/8 becomes 1/4 in two
            // halvings and 3/8 is left alone.
            while (fracRounded % 2 == 0 && denominator % 2 == 0)
            {
                fracRounded /= 2;
                denominator /= 2;
            }

            string fraction = string.Empty;
            if (UseUnicodeFractions)
            {
                fraction = ConvertNumberToSuperscript((int)fracRounded) + "⁄" + ConvertNumberToSubscript(denominator) + INCH;
            }
            else
            {
                // Slash-separated ASCII text with a leading space, e.g. " 1/2" followed by the
                // inch mark for an input of 0.5.
                fraction = SPACE + fracRounded.ToString() + "/" + denominator.ToString() + INCH;
            }

            if (fracRounded == 1 && denominator == 1)
            {
                fraction = ONE;
            }

            if (fracRounded == 0)
            {
                fraction = ZERO;
            }
            return fraction;
        }

        //getting in 1/16 need for Fn
        public static string DecimalToFractionPlainText(double value)
        {
            // Taken from www.tek-tips.com/faqs.cfm?fid=3758
            // Denominator: 16, fraction accuracy 1/16''

            //converting decimal inch part to sixteenths
            double fracRounded = value * 16f;
            // Sixteenths in plain text: 0.8125 × 16 = 13, which is already odd and prints as 13/16
            // with the inch mark.
            fracRounded = Math.Round(fracRounded, 0, MidpointRounding.AwayFromZero);

            //reduce the fraction
            int denominator = 16;
            while (fracRounded % 2 == 0 && denominator % 2 == 0)
            {
                fracRounded /= 2;
                denominator /= 2;
            }

            // Declared without an initial value because both branches of the if below assign it
            // before use.
            string fraction;
            if (UseUnicodeFractions)
            {
                fraction = ConvertNumberToSuperscript((int)fracRounded) + "⁄" + ConvertNumberToSubscript(denominator) + INCH;
            }
            else
            {
                // ASCII form, e.g. 0.25 × 16 = 4 → 2/8 → 1/4, printed as a space, 1/4 and the inch
                // mark.
                fraction = SPACE + fracRounded.ToString() + "/" + denominator.ToString() + INCH;
            }

            if (fracRounded == 1 && denominator == 1)
            {
                fraction = ONE;
            }

            if (fracRounded == 0)
            {
                fraction = ZERO;
            }

            return fraction;
        }

        /// <summary>
        /// Maps 0–16 to Unicode superscript digits, using two glyphs for 10–16. Any other number,
        /// including a negative one, gives an empty string.
        /// </summary>
        private static string ConvertNumberToSuperscript(int number)
        {
            switch (number)
            {
                case 0:
                    return "⁰";
                case 1:
                    return "¹";
                case 2:
                    return "²";
                case 3:
                    return "³";
                case 4:
                    return "⁴";
                case 5:
                    return "⁵";
                case 6:
                    return "⁶";
                case 7:
                    return "⁷";
                case 8:
                    return "⁸";
                case 9:
                    return "⁹";
                case 10:
                    return "¹⁰";
                case 11:
                    return "¹¹";
                case 12:
                    return "¹²";
                case 13:
                    return "¹³";
                case 14:
                    return "¹⁴";
                case 15:
                    return "¹⁵";
                case 16:
                    return "¹⁶";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Subscript counterpart of ConvertNumberToSuperscript with the same 0–16 range; any value
        /// outside that range yields an empty string.
        /// </summary>
        private static string ConvertNumberToSubscript(int number)
        {
            switch (number)
            {
                case 0:
                    return "₀";
                case 1:
                    return "₁";
                case 2:
                    return "₂";
                case 3:
                    return "₃";
                case 4:
                    return "₄";
                case 5:
                    return "₅";
                case 6:
                    return "₆";
                case 7:
                    return "₇";
                case 8:
                    return "₈";
                case 9:
                    return "₉";
                case 10:
                    return "₁₀";
                case 11:
                    return "₁₁";
                case 12:
                    return "₁₂";
                case 13:
                    return "₁₃";
                case 14:
                    return "₁₄";
                case 15:
                    return "₁₅";
                case 16:
                    return "₁₆";
                default:
                    return "";
            }
        }

        #endregion
    }
}
