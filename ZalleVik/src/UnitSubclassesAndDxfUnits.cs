using System;
using System.Globalization;

namespace ZalleVik
{
	public class UnitLinear : Unit
	{
		public bool IsSpecial {get; set;}

		/// <summary>If special mode is enabled, this is observed. Select: 0 = Feet-Inches, 1 = Inches</summary>
		/// <remarks>Implemented Special Modes: Feet-Inches (e.g. 99'-11 3/4")</remarks>
		public SpecialsEnum SpecialMode {get; set;}
		/// <summary>If in one of the fractional modes: Inches (x), Feet-Inches ('-xx)</summary>
		/// <remarks>2 = Halves, 4 = Quarters, 8 = Eighths, 16 = Sixteenths</remarks>
		public int FracDenom {get; set;}

		public bool UseForExport {get; set;} = false;
		public DXFLengthUnit DXFLengthUnit {get; set;}

		public enum SpecialsEnum
		{
			FeetInches = 0,
			Inches = 1,
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding and HTML formatting unique to this unit (eg: fractions, superscripts, etc.)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertHTML(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, true, useInvariantCulture);
		}

		public string ConvertPlainText(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a numerically-formatted string, using System.Math rounding and showWithDigits decimals
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertDigits(double value, bool appendUnit = false, int showWithDigits = 0, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, showWithDigits, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding (for native calculations)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string Convert(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, Digits, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a numeric value of the specified unit (for use with calculations; NOTE: Special Modes not supported)
		/// </summary>
		/// <param name="value">Value to convert</param>
		public double ConvertDouble(double value)
		{
			// Scales first and then snaps to a multiple of Rounding, with halves going away from
			// zero. Example: Multiplier 1 and Rounding 0.5 turn 1.26 into round(2.52) = 3, then 3
			// × 0.5 = 1.5.
			value *= this.Multiplier;
			value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;
			return value;
		}

		internal virtual string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, int showWithDigits = 0, bool useInvariantCulture = false)
		{
			string strRes = String.Empty;
			if (!IsSpecial) {
				value *= this.Multiplier;
				// Snapping to Rounding happens only when the number of decimals requested equals
				// the unit's own Digits.
				if (showWithDigits == Digits) {
					value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;
				}

				bool wasMinVal = false;
				// When UseMinVal is on, values below MinimumValue are shown as "<" followed by the
				// minimum instead of the real value. The check comes after scaling, so
				// MinimumValue is in display units.
				if (value < MinimumValue && Units.UseMinVal) {
					value = MinimumValue;
					wasMinVal = true;
				}

				// Builds a composite format with one '0' placeholder for each decimal. With Digits
				// = 0 the number is formatted without a decimal part.
				string strFormat = Units.FORMAT_OPEN;
				int tempMaxDigits = showWithDigits;
				if (tempMaxDigits > 0) {
					strFormat += Units.DOT;
					while (tempMaxDigits > 0) {
						strFormat += Units.ZERO_DIG;
						--tempMaxDigits;
					}
				}
				strFormat += Units.FORMAT_CLOSE;
				// Without the invariant culture the decimal separator follows the current thread
				// culture.
				string formattedString = (useInvariantCulture) ? String.Format(CultureInfo.InvariantCulture, strFormat, value) : String.Format(strFormat, value);
				strRes = (wasMinVal ? "<" : String.Empty) + formattedString + (appendUnit ? Display : String.Empty);
			} else {
				switch (SpecialMode) {
					case SpecialsEnum.FeetInches:
						strRes = SpecialFeetInches(value, htmlFormat);
						break;
					case SpecialsEnum.Inches:
						strRes = SpecialInches(value, htmlFormat);
						break;
				}
			}
			return strRes;
		}

		/// <summary>
		/// Converts the numerical value given, using the unit's Digits
		/// </summary>
		/// <param name="value">Value to convert</param>
		private string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, htmlFormat, Digits, useInvariantCulture);
		}

		/// <summary>
		/// Converts a unit to Feet-Inches preference (e.g. 9.5 mm == 0'  3/8")
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="htmlFormat">True to use HTML formatting (eg fractions, degrees, etc.)</param>
		private string SpecialFeetInches(double value, bool htmlFormat = false)
		{
			string strRes = String.Empty;
			string strFormat = Units.FORMAT_OPEN + Units.FORMAT_CLOSE;

			// The sign is taken off first so that ft, inch_i and the fraction are all worked out
			// from the magnitude. It is shown again as a leading "- ".
			bool neg = (value < 0);
			value = Math.Abs(value);
			//convert to inches float
			value *= 39.370079040527344;

			//feet are all of inches/12
			int ft = (int)value / 12;
			//and working inches are mod12 ...
			double inch = value % 12;
			//... of which all full integers are...
			int inch_i = (int)inch;
			//and the remainder is fractional component.
			bool wasMinVal = false;
			// MinimumValue is compared against the inch value, after the sign has been removed, so
			// a tiny negative value also becomes "- <" followed by the minimum.
			if (value < MinimumValue && Units.UseMinVal) {
				ft = 0;
				inch_i = 0;
				inch = MinimumValue;
				wasMinVal = true;
			}
			double fraction = inch - inch_i;

			string fraction_s = string.Empty;
			// FracDenom values other than 2, 4, 8 or 16 show whole inches only, with no fraction.
			if (FracDenom == 2) {
				fraction_s = htmlFormat ? Units.DecimalToFractionHalves(fraction) : Units.DecimalToFractionHalvesPlainText(fraction);
			} else if (FracDenom == 4) {
				fraction_s = htmlFormat ? Units.DecimalToFractionQuarters(fraction) : Units.DecimalToFractionQuartersPlainText(fraction);
			} else if (FracDenom == 8) {
				fraction_s = htmlFormat ? Units.DecimalToFractionEighths(fraction) : Units.DecimalToFractionEighthsPlainText(fraction);
			} else if (FracDenom == 16) {
				fraction_s = htmlFormat ? Units.DecimalToFraction(fraction) : Units.DecimalToFractionPlainText(fraction);
			} else {
				fraction_s = Units.INCH;
			}

			// A fraction that rounds up to a whole inch is carried into inch_i and the fraction
			// text is dropped. For example, 11.99 in with sixteenths would otherwise show as 11
			// and 16/16.
			if (fraction_s == Units.ONE) {
				inch_i++;
				fraction_s = Units.INCH;
			} else if (fraction_s == Units.ZERO) {
				fraction_s = Units.INCH;
			}

			// The carry above can make inch_i reach 12, and it is never more than 12, so one
			// subtraction is enough. Example: 11.99 in becomes 1' 0".
			if (inch_i >= 12) {
				inch_i -= 12;
				ft++;
			}

			//build the string
			strRes = (neg ? "- " : String.Empty) + (wasMinVal ? "<" : String.Empty) +
				String.Format(strFormat, (double)ft) + "' " + String.Format(strFormat, (double)inch_i) + fraction_s;
			return strRes;
		}

		/// <summary>
		/// Converts a unit to Inches preference (e.g. 9.5 mm == 3/8")
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="htmlFormat">True to use HTML formatting (eg fractions, degrees, etc.)</param>
		private string SpecialInches(double value, bool htmlFormat = false)
		{
			string strRes = String.Empty;
			string strFormat = Units.FORMAT_OPEN + Units.FORMAT_CLOSE;

			// For negatives the minus sign goes into the format string in front of the number, so
			// the fraction keeps no sign of its own.
			if (value < 0) {
				value = -value;
				strFormat = "-" + strFormat;
			}
			//convert to inches float
			value *= 39.370079040527344;

			//whole inches
			int inch = (int)value;
			//and the remainder is fractional component.
			bool wasMinVal = false;
			if (value < MinimumValue && Units.UseMinVal) {
				inch = 0;
				value = MinimumValue;
				wasMinVal = true;
			}
			double fraction = value - inch;

			string fraction_s = string.Empty;
			if (FracDenom == 2) {
				fraction_s = htmlFormat ? Units.DecimalToFractionHalves(fraction) : Units.DecimalToFractionHalvesPlainText(fraction);
			} else if (FracDenom == 4) {
				fraction_s = htmlFormat ? Units.DecimalToFractionQuarters(fraction) : Units.DecimalToFractionQuartersPlainText(fraction);
			} else if (FracDenom == 8) {
				fraction_s = htmlFormat ? Units.DecimalToFractionEighths(fraction) : Units.DecimalToFractionEighthsPlainText(fraction);
			} else if (FracDenom == 16) {
				fraction_s = htmlFormat ? Units.DecimalToFraction(fraction) : Units.DecimalToFractionPlainText(fraction);
			} else {
				fraction_s = Units.INCH;
			}

			// A fraction that rounds to a whole inch is carried. There are no feet here, so inch
			// can grow without a limit.
			if (fraction_s == Units.ONE) {
				inch++;
				fraction_s = Units.INCH;
			} else if (fraction_s == Units.ZERO) {
				fraction_s = Units.INCH;
			}

			//build the string
			strRes = (wasMinVal ? "<" : String.Empty) + String.Format(strFormat, (double)inch) + fraction_s;
			return strRes;
		}
	}

	/// <summary>
	/// Picks its display unit per value: steps to a larger unit while the number would not fit in
	/// Digits, and to a smaller one while it is below 1. Multipliers, Roundings, DisplayUnits and
	/// MaxDigits are indexed together, so they must all be the same length and BaseIdx must be a
	/// valid index into them.
	/// </summary>
	public class UnitDynamicLinear : UnitLinear
	{
		/// <summary> Where in the Multipliers[] array is the native unit </summary>
		public int BaseIdx {get; set;}
		/// <summary> A float array of multipliers to convert native value into this unit </summary>
		/// <remarks>The index of the native unit is placed in BaseIdx</remarks>
		public float[] Multipliers {get; set;}
		/// <summary> A string array of the units to be displayed </summary>
		public string[] DisplayUnits {get; set;}
		/// <summary> A float array of roundings ([0.001, 0.01, 0.1, 1, 5, 10]) to apply</summary>
		public float[] Roundings {get; set;}
		/// <summary> Maximum digits after the decimal point for each unit </summary>
		public int[] MaxDigits {get; set;}

		/// <summary>
		/// This overrides the base formatting fully: IsSpecial, SpecialMode, MinimumValue and
		/// Display are not used here, and the unit text comes from DisplayUnits instead.
		/// </summary>
		internal override string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, int showWithDigits = 0, bool useInvariantCulture = false)
		{
			int useIdx = BaseIdx;
			int arrCount = Multipliers.Length;

			//Move up through the multipliers while the value is too large, then down while it is below 1
            double maxVal = Math.Pow(10, Digits) - 0.1;
            float rounding = Roundings[useIdx];
            // The search runs on the magnitude and the sign is put back only at the end, so
            // negative values choose the same unit as their positive counterparts.
            double calcVal = Math.Abs(value) * Multipliers[useIdx];
            // Climbing stops at the last entry, so a value that is too large for every unit is
            // still shown in the largest one, with more digits than Digits.
            while (calcVal >= maxVal && (useIdx + 1) < arrCount) {
                useIdx++;
                rounding = Roundings[useIdx];
                calcVal = Math.Abs(value) * Multipliers[useIdx];
			}
			// Zero never reaches 1, so it always falls through to index 0, the smallest unit.
			while (calcVal < 1 && useIdx > 0) {
				useIdx--;
				rounding = Roundings[useIdx];
				calcVal = Math.Abs(value) * Multipliers[useIdx];
			}

			//Get allowed digits, round value, properly truncate
			int allowedDigits = GetAllowedDigits(calcVal, Digits, MaxDigits[useIdx]);
            // The 0.01 / 10^digits nudge pushes a value lying just under a rounding midpoint, from
            // float error, onto the upper side. With a step of 1 the value is rounded to
            // allowedDigits decimals; with any other step, value / step is rounded to one decimal
            // fewer before it is scaled back.
            double calcVal2 = Math.Round((calcVal + 0.01 / Math.Pow(10, allowedDigits)) / rounding, rounding == 1f ? allowedDigits : allowedDigits - 1, MidpointRounding.AwayFromZero) * rounding;
            // Rounding can carry the value past maxVal (999.96 becomes 1000.0 with Digits = 3). In
            // that case it moves up one unit once and rounds to plain decimals, without the
            // Roundings step.
            if (calcVal2 >= maxVal && (useIdx + 1) < arrCount) {
                useIdx++;
                calcVal = Math.Abs(value) * Multipliers[useIdx];
                allowedDigits = GetAllowedDigits(calcVal, Digits, MaxDigits[useIdx]);
                calcVal2 = Math.Round((calcVal + 0.01 / Math.Pow(10, allowedDigits)), allowedDigits, MidpointRounding.AwayFromZero);
            }

            // Decimals are worked out again from the rounded value, since rounding can add an
            // integer digit (9.96 becomes 10.0, which leaves one fewer decimal).
            allowedDigits = GetAllowedDigits(calcVal2, Digits, MaxDigits[useIdx]);
            string format = string.Format("F{0}", allowedDigits);

            if (useInvariantCulture) {
                // Math.Sign restores the sign here, and a zero input stays 0 because its sign is
                // 0.
                return (Math.Sign(value) * calcVal2).ToString(format, CultureInfo.InvariantCulture) + (appendUnit ? DisplayUnits[useIdx] : String.Empty);
            } else {
                return (Math.Sign(value) * calcVal2).ToString(format) + (appendUnit ? DisplayUnits[useIdx] : String.Empty);
            }
		}

		/// <summary>
		/// Calculate the right number of allowed digits (total) for a number to fit inside the specified 'Digits' value, and within the right places after the decimal
		/// </summary>
		private static int GetAllowedDigits(double value, int maxTotalDigits, int maxDigitsAfterDecimal)
		{
			int res = 0;
			if (value >= 1) { res += 1; }
			if (value >= 10) { res += 1; }
			if (value >= 100) { res += 1; }
			if (value >= 1000) { res += 1; }
			res = maxTotalDigits - res;
			if (res < 0) { res = 0; }
			if (res > maxDigitsAfterDecimal) { res = maxDigitsAfterDecimal; }
			return res;
		}
	}

	public class UnitAngle : Unit
	{
		public DXFAngleUnit DXFAngleUnit {get; set;} = DXFAngleUnit.DecimalDegress;

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding and HTML formatting unique to this unit (eg: fractions, superscripts, etc.)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertHTML(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, true, useInvariantCulture);
		}

		public string ConvertPlainText(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding (for native calculations)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string Convert(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a numeric value of the specified unit (for use with calculations; NOTE: Special Modes not supported)
		/// </summary>
		/// <param name="value">Value to convert</param>
		public double ConvertDouble(double value)
		{
			value *= this.Multiplier;
			value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;
			return value;
		}

		private string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, bool useInvariantCulture = false)
		{
			string strRes = String.Empty;
			value *= this.Multiplier;
			// Angle, area, volume and level all use the same path: scale, snap to Rounding with
			// halves going away from zero, then format with Digits decimals. htmlFormat is not
			// used here.
			value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;

			string strFormat = Units.FORMAT_OPEN;
			int tempMaxDigits = Digits;
			if (tempMaxDigits > 0) {
				strFormat += Units.DOT;
				while (tempMaxDigits > 0) {
					strFormat += Units.ZERO_DIG;
					--tempMaxDigits;
				}
			}
			strFormat += Units.FORMAT_CLOSE;

			return (useInvariantCulture ? String.Format(CultureInfo.InvariantCulture, strFormat, value) : String.Format(strFormat, value)) + (appendUnit ? Display : String.Empty);
		}
	}

	public class UnitArea : Unit
	{
		/// <summary> UnitLinear values to use in conversion (gets squared in output only [^2]) </summary>
		/// <remarks>This is to specify the linear unit that's being "squared" so we don't apply its conversions to the Area as well</remarks>
		public UnitLinear ComponentUnit {get; set;}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding and HTML formatting unique to this unit (eg: fractions, superscripts, etc.)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertHTML(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, true, useInvariantCulture);
		}

		public string ConvertPlainText(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding (for native calculations)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string Convert(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		private string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, bool useInvariantCulture = false)
		{
			string strRes = String.Empty;
			value *= this.Multiplier;
			value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;

			string strFormat = Units.FORMAT_OPEN;
			int tempMaxDigits = Digits;
			if (tempMaxDigits > 0) {
				strFormat += Units.DOT;
				while (tempMaxDigits > 0) {
					strFormat += Units.ZERO_DIG;
					--tempMaxDigits;
				}
			}
			strFormat += Units.FORMAT_CLOSE;

			return (useInvariantCulture ? String.Format(CultureInfo.InvariantCulture, strFormat, value) : String.Format(strFormat, value)) + (appendUnit ? Display : String.Empty);
		}
	}

	public class UnitVolume : Unit
	{
		/// <summary> UnitLinear values to use in conversion (gets cubed in output only [^3]) </summary>
		/// <remarks>This is to specify the linear unit that's being "cubed" so we don't apply its conversions to the Volume as well</remarks>
		public UnitLinear ComponentUnit {get; set;}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding and HTML formatting unique to this unit (eg: fractions, superscripts, etc.)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertHTML(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, true, useInvariantCulture);
		}

		public string ConvertPlainText(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding (for native calculations)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string Convert(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		private string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, bool useInvariantCulture = false)
		{
			string strRes = String.Empty;
			value *= this.Multiplier;
			value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;

			string strFormat = Units.FORMAT_OPEN;
			int tempMaxDigits = Digits;
			if (tempMaxDigits > 0) {
				strFormat += Units.DOT;
				while (tempMaxDigits > 0) {
					strFormat += Units.ZERO_DIG;
					--tempMaxDigits;
				}
			}
			strFormat += Units.FORMAT_CLOSE;

			return (useInvariantCulture ? String.Format(CultureInfo.InvariantCulture, strFormat, value) : String.Format(strFormat, value)) + (appendUnit ? Display : String.Empty);
		}
	}

	public enum DXFAngleUnit
	{
		DecimalDegress = 0,
		DegreesMinsSecs = 1,
		Grad = 2,
		Rad = 3
	}

	public enum DXFLengthUnit
	{
		UnitLess = 0,
		Inches = 1,
		Feet = 2,
		Miles = 3,
		Millimeters = 4,
		Centimeters = 5,
		Meters = 6,
		Kilometers = 7,
		Mircoinches = 8,
		Mils = 9,
		Yards = 10,
		Angstroms = 11,
		Nanometers = 12,
		Microns = 13,
		Decimeters = 14,
		Decameters = 15,
		Hectometers = 16,
		Gigameters = 17,
		Astrological = 18,
		LightYears = 19,
		Parsecs = 20,
		USSurveyFeet = 21,
		USSurveyInch = 22,
		USSurveyYard = 23,
		USSurveyMile = 24
	}

	public class UnitGradient : Unit
	{
		/// <summary>If special mode is enabled, this is observed. Select: 0 = Degrees, 1 = 1:X</summary>
		/// <remarks>Implemented Special Modes: Degrees (slope angle from a percent grade), 1:X (run per unit of rise)</remarks>
		public SpecialsEnum SpecialMode {get; set;}
		/// <summary> Indicates whether using special conversion mode (degrees, 1:x) </summary>
		public bool IsSpecial {get; set;}
		/// <summary> UnitLinear values to use in conversion (1:x only) </summary>
		public UnitLinear ComponentUnit {get; set;}

		public enum SpecialsEnum
		{
			Degrees = 0,
			OneInX = 1,
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding and HTML formatting unique to this unit (eg: fractions, superscripts, etc.)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertHTML(double value, bool appendUnit = false)
		{
			return _Convert(value, appendUnit, true);
		}

		public string ConvertPlainText(double value, bool appendUnit = false)
		{
			return _Convert(value, appendUnit, false);
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding (for native calculations)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string Convert(double value, bool appendUnit = false)
		{
			return _Convert(value, appendUnit, false);
		}

		/// <summary>
		/// Converts a gradient value as a plain number, in degrees or as 1:X
		/// </summary>
		/// <param name="value">Value to convert</param>
		private string _Convert(double value, bool appendUnit = false, bool htmlFormat = false)
		{
			string strRes = string.Empty;
			// Unlike the other units, this does not take a useInvariantCulture option, so the
			// output always follows the current culture.
			if (!IsSpecial) {
				value *= this.Multiplier;
				value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;

				string strFormat = Units.FORMAT_OPEN;
				int tempMaxDigits = Digits;
				if (tempMaxDigits > 0) {
					strFormat += Units.DOT;
					while (tempMaxDigits > 0) {
						strFormat += Units.ZERO_DIG;
						--tempMaxDigits;
					}
				}
				strFormat += Units.FORMAT_CLOSE;

				strRes = String.Format(strFormat, value) + (appendUnit ? Display : String.Empty);
			} else {
				string strFormat;
				int tempMaxDigits;
				switch (SpecialMode) {
					case SpecialsEnum.Degrees:
						// Treats the value as a percent grade and turns it into the slope angle.
						// Example: 100 % gives atan(1) = 45°.
						value = Math.Round((Math.Atan(value / 100) * 180 / Math.PI / Rounding), 0, MidpointRounding.AwayFromZero) * Rounding;

						strFormat = Units.FORMAT_OPEN;
						tempMaxDigits = Digits;
						if (tempMaxDigits > 0) {
							strFormat += Units.DOT;
							while (tempMaxDigits > 0) {
								strFormat += Units.ZERO_DIG;
								--tempMaxDigits;
							}
						}
						strFormat += Units.FORMAT_CLOSE;

						strRes = String.Format(strFormat, value) + (appendUnit ? Display : String.Empty);
						break;
					case SpecialsEnum.OneInX:
						// Near-zero grades are not divided. The zero-formatted number has its '0'
						// characters replaced with '-', so a flat grade reads as dashes after "1:"
						// rather than as a huge run.
						if (Math.Abs(value) < 0.001) {
							strFormat = Units.FORMAT_OPEN;
							tempMaxDigits = Digits;
							if (tempMaxDigits > 0) {
								strFormat += Units.DOT;
								while (tempMaxDigits > 0) {
									strFormat += Units.ZERO_DIG;
									--tempMaxDigits;
								}
							}
							strFormat += Units.FORMAT_CLOSE;

							strRes = String.Format(strFormat, value);
							strRes = strRes.Replace('0', '-');
							strRes = "1:" + strRes + (appendUnit ? Display : String.Empty);
						} else {
							// Run per unit of rise. Example: a 2 % grade with Multiplier 1 gives
							// 100 / 2 = 50, shown as "1:50".
							value = 100.0f * Multiplier / value;
							value = Math.Round((value / Rounding), 0, MidpointRounding.AwayFromZero) * Rounding;

							strFormat = Units.FORMAT_OPEN;
							tempMaxDigits = Digits;
							if (tempMaxDigits > 0) {
								strFormat += Units.DOT;
								while (tempMaxDigits > 0) {
									strFormat += Units.ZERO_DIG;
									--tempMaxDigits;
								}
							}
							strFormat += Units.FORMAT_CLOSE;

							strRes = "1:" + String.Format(strFormat, value) + (appendUnit ? Display : String.Empty);
						}
						break;
					default:
						// This is reached only for a SpecialMode value outside the enum.
						strRes = "??";
						break;
				}
			}
			return strRes;
		}
	}

	public class UnitLevel : Unit
	{
		public UnitLinear ComponentUnit {get; set;}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding and HTML formatting unique to this unit (eg: fractions, superscripts, etc.)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string ConvertHTML(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, true, useInvariantCulture);
		}

		public string ConvertPlainText(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		/// <summary>
		/// Converts the numerical value given to a unit-formatted string, using System.Math rounding (for native calculations)
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="appendUnit">If true, appends the "Display" string after the value</param>
		public string Convert(double value, bool appendUnit = false, bool useInvariantCulture = false)
		{
			return _Convert(value, appendUnit, false, useInvariantCulture);
		}

		private string _Convert(double value, bool appendUnit = false, bool htmlFormat = false, bool useInvariantCulture = false)
		{
			string strRes = String.Empty;
			value *= this.Multiplier;
			value = Math.Round(value / this.Rounding, 0, MidpointRounding.AwayFromZero) * this.Rounding;

			string strFormat = Units.FORMAT_OPEN;
			int tempMaxDigits = Digits;
			if (tempMaxDigits > 0) {
				strFormat += Units.DOT;
				while (tempMaxDigits > 0) {
					strFormat += Units.ZERO_DIG;
					--tempMaxDigits;
				}
			}
			strFormat += Units.FORMAT_CLOSE;

			return (useInvariantCulture ? String.Format(CultureInfo.InvariantCulture, strFormat, value) : String.Format(strFormat, value)) + (appendUnit ? Display : String.Empty);
		}
	}
}
