/*
 * Holds the app's unit choices as static properties backed by stored preferences, with a
 * metric/imperial switch that decides which of two parallel sets of unit IDs is in effect. Each
 * stored setting pairs a nullable cache field with a preference key equal to its property name.
 * Reads and writes go through SettingsExtensions helpers, which are given a default to use when
 * nothing is stored. Read-only properties such as LinearId pick the metric or imperial ID from
 * MetricSelected, and AppendSettings, GetContourStepUnit and the two depth conversions build on
 * those. Reset clears most caches and removes the matching stored keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services;
using MvvmCross;
using ZalleVik;

namespace SolsaVel.Core.Settings
{
	public class MeasuringUnitsSettings
	{
		/// <summary>
		/// Resolved from the MvvmCross IoC container on first use of Preferences and then reused,
		/// so an IPreferencesService must be registered before Reset runs.
		/// </summary>
		private static Services.IPreferencesService _preferencesService;
		private static Services.IPreferencesService Preferences => _preferencesService ?? (_preferencesService = Mvx.IoCProvider.Resolve<IPreferencesService>());

		/// <summary>
		/// Fallback unit IDs passed to GetPreference for the metric set when nothing is stored for
		/// that property.
		/// </summary>
		private static int _defaultMetricLinearId = 1002;
		private static int _defaultMetricAngleId = 101;
		private static int _defaultMetricAreaId = 1001;
		private static int _defaultMetricVolumeId = 1001;
		private static int _defaultMetricGradientId = 100;
		private static int _defaultMetricExportId = 1001;

		/// <summary>
		/// Imperial fallbacks, used the same way; angle and gradient have the same defaults as the
		/// metric set.
		/// </summary>
		private static int _defaultImperialLinearId = 3001;
		private static int _defaultImperialAngleId = 101;
		private static int _defaultImperialAreaId = 3001;
		private static int _defaultImperialVolumeId = 3000;
		private static int _defaultImperialGradientId = 100;
		private static int _defaultImperialExportId = 3000;

		/// <summary>
		/// Fallback for MetricSelected, so with nothing stored every ID-choosing property resolves
		/// through the metric set.
		/// </summary>
		private static bool _defaultMetricSelected = true;

		/// <summary>
		/// DefaultLinearMeters and DefaultLinearFeet are what GetContourStepUnit falls back to, and
		/// DynamicUnit chooses between DynamicMetric and DynamicImperial; all four are public,
		/// mutable static fields.
		/// </summary>
		public static int DefaultLinearMeters = 1002;
		public static int DefaultLinearFeet = 3000;
		public static int DynamicMetric = 10001;
		public static int DynamicImperial = 10102;

		public enum DepthMetricUnits
		{
			Metres,
			Centimetres,
			Millimetres,
		}

		public enum DepthImperialUnits
		{
			Feet,
			Inches,
		}

		public enum SettingOutUnits
		{
			Metres,
			Feet,
		}

		public enum SettingOutSeparator
		{
			Decimal,
			Comma,
		}

		public enum SettingOutRelativism
		{
			Origin,
			Relative,
		}

		/// <summary>
		/// Nullable cache fields, one per stored setting; each is handed by ref to the
		/// SettingsExtensions helpers together with its key, and Reset sets most of them back to
		/// null.
		/// </summary>
		private static bool? _metricSelected = null;
		private static int? _linearMetricId = null;
		private static int? _linearImperialId = null;
		private static int? _angleMetricId = null;
		private static int? _angleImperialId = null;
		private static int? _areaMetricId = null;
		private static int? _areaImperialId = null;
		private static int? _volumeMetricId = null;
		private static int? _volumeImperialId = null;
		private static int? _gradientMetricId = null;
		private static int? _gradientImperialId = null;
		private static int? _exportMetricId = null;
		private static int? _exportImperialId = null;
		private static DepthMetricUnits? _depthMetricUnitSelection = null;
		private static DepthImperialUnits? _depthImperialUnitSelection = null;
		private static SettingOutUnits? _settingOutUnitSelection = null;
		private static SettingOutSeparator? _settingOutSeparatorSelection = null;
		private static SettingOutUnits? _settingOutAppUnitSelection = null;
		private static SettingOutRelativism? _settingOutPointRelativism = null;

		// All the allowed contour units ID's
		private static List<int> AllowedContourUnits = new List<int>() {
			1001,
			1002,
			1003,
			3000,
			3001,
		};

		/// <summary>
		/// Yields DynamicMetric (10001) when MetricSelected is true, else DynamicImperial (10102);
		/// nothing is stored for it.
		/// </summary>
		public static int DynamicUnit { get => MetricSelected ? DynamicMetric : DynamicImperial; }
		/// <summary>
		/// Master switch read by every ID-choosing property below, so changing it changes LinearId,
		/// AreaId and the rest at once while both stored ID sets stay as they are.
		/// </summary>
		public static bool MetricSelected
		{
			set => SettingsExtensions.SetPreference<bool>(ref _metricSelected, nameof(MetricSelected), value);
			get => SettingsExtensions.GetPreference<bool>(ref _metricSelected, nameof(MetricSelected), _defaultMetricSelected);
		}

		/// <summary>
		/// Metric and imperial IDs are stored under separate keys, so a choice made under one
		/// system survives a switch to the other and back.
		/// </summary>
		public static int LinearMetricId
		{
			set => SettingsExtensions.SetPreference<int>(ref _linearMetricId, nameof(LinearMetricId), value);
			get => SettingsExtensions.GetPreference<int>(ref _linearMetricId, nameof(LinearMetricId), _defaultMetricLinearId);
		}

		public static int LinearImperialId
		{
			set => SettingsExtensions.SetPreference<int>(ref _linearImperialId, nameof(LinearImperialId), value);
			get => SettingsExtensions.GetPreference<int>(ref _linearImperialId, nameof(LinearImperialId), _defaultImperialLinearId);
		}

		public static int AngleMetricId
		{
			set => SettingsExtensions.SetPreference<int>(ref _angleMetricId, nameof(AngleMetricId), value);
			get => SettingsExtensions.GetPreference<int>(ref _angleMetricId, nameof(AngleMetricId), _defaultMetricAngleId);
		}

		public static int AngleImperialId
		{
			set => SettingsExtensions.SetPreference<int>(ref _angleImperialId, nameof(AngleImperialId), value);
			get => SettingsExtensions.GetPreference<int>(ref _angleImperialId, nameof(AngleImperialId), _defaultImperialAngleId);
		}

		public static int AreaMetricId
		{
			set => SettingsExtensions.SetPreference<int>(ref _areaMetricId, nameof(AreaMetricId), value);
			get => SettingsExtensions.GetPreference<int>(ref _areaMetricId, nameof(AreaMetricId), _defaultMetricAreaId);
		}

		public static int AreaImperialId
		{
			set => SettingsExtensions.SetPreference<int>(ref _areaImperialId, nameof(AreaImperialId), value);
			get => SettingsExtensions.GetPreference<int>(ref _areaImperialId, nameof(AreaImperialId), _defaultImperialAreaId);
		}

		public static int VolumeMetricId
		{
			set => SettingsExtensions.SetPreference<int>(ref _volumeMetricId, nameof(VolumeMetricId), value);
			get => SettingsExtensions.GetPreference<int>(ref _volumeMetricId, nameof(VolumeMetricId), _defaultMetricVolumeId);
		}

		public static int VolumeImperialId
		{
			set => SettingsExtensions.SetPreference<int>(ref _volumeImperialId, nameof(VolumeImperialId), value);
			get => SettingsExtensions.GetPreference<int>(ref _volumeImperialId, nameof(VolumeImperialId), _defaultImperialVolumeId);
		}

		public static int GradientMetricId
		{
			set => SettingsExtensions.SetPreference<int>(ref _gradientMetricId, nameof(GradientMetricId), value);
			get => SettingsExtensions.GetPreference<int>(ref _gradientMetricId, nameof(GradientMetricId), _defaultMetricGradientId);
		}

		public static int GradientImperialId
		{
			set => SettingsExtensions.SetPreference<int>(ref _gradientImperialId, nameof(GradientImperialId), value);
			get => SettingsExtensions.GetPreference<int>(ref _gradientImperialId, nameof(GradientImperialId), _defaultImperialGradientId);
		}

		public static int ExportMetricId
		{
			set => SettingsExtensions.SetPreference<int>(ref _exportMetricId, nameof(ExportMetricId), value);
			get => SettingsExtensions.GetPreference<int>(ref _exportMetricId, nameof(ExportMetricId), _defaultMetricExportId);
		}

		public static int ExportImperialId
		{
			set => SettingsExtensions.SetPreference<int>(ref _exportImperialId, nameof(ExportImperialId), value);
			get => SettingsExtensions.GetPreference<int>(ref _exportImperialId, nameof(ExportImperialId), _defaultImperialExportId);
		}

		/// <summary>
		/// Depth units are stored as enum values with fixed defaults of Metres and Feet; the
		/// conversion methods read the one that matches MetricSelected.
		/// </summary>
		public static DepthMetricUnits DepthMetricUnitSelection
		{
			set => SettingsExtensions.SetPreference<DepthMetricUnits>(ref _depthMetricUnitSelection, nameof(DepthMetricUnitSelection), value);
			get => SettingsExtensions.GetPreference<DepthMetricUnits>(ref _depthMetricUnitSelection, nameof(DepthMetricUnitSelection), DepthMetricUnits.Metres);
		}

		public static DepthImperialUnits DepthImperialUnitSelection
		{
			set => SettingsExtensions.SetPreference<DepthImperialUnits>(ref _depthImperialUnitSelection, nameof(DepthImperialUnitSelection), value);
			get => SettingsExtensions.GetPreference<DepthImperialUnits>(ref _depthImperialUnitSelection, nameof(DepthImperialUnitSelection), DepthImperialUnits.Feet);
		}

		/// <summary>
		/// The default is not fixed: with nothing stored it follows MetricSelected at the time of
		/// the read, giving Metres when true and Feet when false.
		/// </summary>
		public static SettingOutUnits SettingOutCadUnitSelection
		{
			set => SettingsExtensions.SetPreference<SettingOutUnits>(ref _settingOutUnitSelection, nameof(SettingOutCadUnitSelection), value);
			get => SettingsExtensions.GetPreference<SettingOutUnits>(ref _settingOutUnitSelection, nameof(SettingOutCadUnitSelection), MetricSelected ? SettingOutUnits.Metres : SettingOutUnits.Feet);
		}

		/// <summary>
		/// With nothing stored, the current culture's decimal separator decides: "." gives Decimal
		/// and anything else, for example ",", gives Comma.
		/// </summary>
		public static SettingOutSeparator SettingOutSeparatorSelection
		{
			set => SettingsExtensions.SetPreference<SettingOutSeparator>(ref _settingOutSeparatorSelection, nameof(SettingOutSeparatorSelection), value);
			get => SettingsExtensions.GetPreference<SettingOutSeparator>(ref _settingOutSeparatorSelection, nameof(SettingOutSeparatorSelection), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "." ? SettingOutSeparator.Decimal : SettingOutSeparator.Comma);
		}

		/// <summary>
		/// Same MetricSelected-based default as SettingOutCadUnitSelection, but stored under its
		/// own key.
		/// </summary>
		public static SettingOutUnits SettingOutAppUnitSelection
		{
			set => SettingsExtensions.SetPreference<SettingOutUnits>(ref _settingOutAppUnitSelection, nameof(SettingOutAppUnitSelection), value);
			get => SettingsExtensions.GetPreference<SettingOutUnits>(ref _settingOutAppUnitSelection, nameof(SettingOutAppUnitSelection), MetricSelected ? SettingOutUnits.Metres : SettingOutUnits.Feet);
		}

		/// <summary>
		/// Defaults to Origin; unlike most stored settings here, Reset leaves its cache and key
		/// alone.
		/// </summary>
		public static SettingOutRelativism SettingOutPointRelativism
		{
			set => SettingsExtensions.SetPreference<SettingOutRelativism>(ref _settingOutPointRelativism, nameof(SettingOutPointRelativism), value);
			get => SettingsExtensions.GetPreference<SettingOutRelativism>(ref _settingOutPointRelativism, nameof(SettingOutPointRelativism), SettingOutRelativism.Origin);
		}

		/// <summary>
		/// Each of these ID properties returns the stored metric or imperial ID according to
		/// MetricSelected; they have no setters, so changes go through the paired properties above.
		/// </summary>
		public static int LinearId
		{
			get => MetricSelected ? LinearMetricId : LinearImperialId;
		}
		public static int AngleId
		{
			get => MetricSelected ? AngleMetricId : AngleImperialId;
		}

		public static int AreaId
		{
			get => MetricSelected ? AreaMetricId : AreaImperialId;
		}

		public static int VolumeId
		{
			get => MetricSelected ? VolumeMetricId : VolumeImperialId;
		}

		public static int GradientId
		{
			get => MetricSelected ? GradientMetricId : GradientImperialId;
		}

		public static int ExportId
		{
			get => MetricSelected ? ExportMetricId : ExportImperialId;
		}

		/// <summary>
		/// Clearing only the keys would leave the cache fields non-null, so both steps are done.
		/// MetricSelected and SettingOutPointRelativism are not touched, so the metric/imperial
		/// choice survives.
		/// </summary>
		public static void Reset()
		{
			_linearMetricId = null;
			_linearImperialId = null;
			_angleMetricId = null;
			_angleImperialId = null;
			_areaMetricId = null;
			_areaImperialId = null;
			_volumeMetricId = null;
			_volumeImperialId = null;
			_gradientMetricId = null;
			_gradientImperialId = null;
			_exportMetricId = null;
			_exportImperialId = null;
			_depthMetricUnitSelection = null;
			_depthImperialUnitSelection = null;
			_settingOutUnitSelection = null;
			_settingOutSeparatorSelection = null;
			_settingOutAppUnitSelection = null;

			// Keys are removed by nameof of each property, the same key name each property passes
			// to the helpers, so a rename keeps both in step.
			Preferences.Remove(nameof(LinearMetricId));
			Preferences.Remove(nameof(LinearImperialId));
			Preferences.Remove(nameof(AngleMetricId));
			Preferences.Remove(nameof(AngleImperialId));
			Preferences.Remove(nameof(AreaMetricId));
			Preferences.Remove(nameof(AreaImperialId));
			Preferences.Remove(nameof(VolumeMetricId));
			Preferences.Remove(nameof(VolumeImperialId));
			Preferences.Remove(nameof(GradientMetricId));
			Preferences.Remove(nameof(GradientImperialId));
			Preferences.Remove(nameof(ExportMetricId));
			Preferences.Remove(nameof(ExportImperialId));
			Preferences.Remove(nameof(DepthMetricUnitSelection));
			Preferences.Remove(nameof(DepthImperialUnitSelection));
			Preferences.Remove(nameof(SettingOutCadUnitSelection));
			Preferences.Remove(nameof(SettingOutSeparatorSelection));
			Preferences.Remove(nameof(SettingOutAppUnitSelection));
		}

		/// <summary>
		/// Writes a plain-text dump of the unit settings to sb, one line per setting.
		/// </summary>
		public static void AppendSettings(StringBuilder sb)
		{
			// Each ID is resolved through Units. A lookup that returns null drops that line, while
			// the five enum selections below are always written.
			UnitAngle angleUnit = Units.FindAngleWithID(AngleId);
			UnitArea areaUnit = Units.FindAreaWithID(AreaId);
			// ExportId is looked up among linear units, so an ExportId that is not a linear unit
			// ID produces no ExportUnit line.
			UnitLinear exportLinearUnit = Units.FindLinearWithID(ExportId);
			UnitGradient gradientUnit = Units.FindGradientWithID(GradientId);
			UnitLinear linearUnit = Units.FindLinearWithID(LinearId);
			UnitVolume volumeUnit = Units.FindVolumeWithID(VolumeId);
            
			if (MetricSelected)
			{
				sb.AppendLine("Metric or Imperial: Metric");
			}
			else
			{
				sb.AppendLine("Metric or Imperial: Imperial");
			}


			// Each line gives a label, the raw ID and then the unit's UserList, for example
			// "AngleUnit: 101 -> " followed by that list.
			if (angleUnit != null) sb.AppendLine($"AngleUnit: {AngleId} -> {angleUnit.UserList}");
			if (areaUnit != null) sb.AppendLine($"AreaUnit: {AreaId} -> {areaUnit.UserList}");
			if (exportLinearUnit != null) sb.AppendLine($"ExportUnit: {ExportId} -> {exportLinearUnit.UserList}");
			if (gradientUnit != null) sb.AppendLine($"GradientUnit: {GradientId} -> {gradientUnit.UserList}");
			if (linearUnit != null) sb.AppendLine($"LinearUnit: {LinearId} -> {linearUnit.UserList}");
			if (volumeUnit != null) sb.AppendLine($"VolumeUnit: {VolumeId} -> {volumeUnit.UserList}");
			
			sb.AppendLine($"DepthMetricUnit: {DepthMetricUnitSelection}");
			sb.AppendLine($"DepthImperialUnit: {DepthImperialUnitSelection}");
			sb.AppendLine($"SettingOutCSVUnitSelection: {SettingOutCadUnitSelection}");
			sb.AppendLine($"SettingOutSeparatorSelection: {SettingOutSeparatorSelection}");
			sb.AppendLine($"SettingOutAppUnitSelection: {SettingOutAppUnitSelection}");
			
		}

		/// <summary>
		/// Get or set what unit contours are displayed in. If the unit selection is "metric" then it will return meters
		/// if the unit selection is "imperial" it will return feet.
		/// If the linear unit is of an undefined measurement it will return meters/feet accordingly.
		/// </summary>
		/// <returns>(1002) Meters | (3000) Feet</returns>
		public static int GetContourStepUnit()
		{
			// The lookup goes through LinearId, so it follows MetricSelected.
			UnitLinear unitLinear = Units.FindLinearWithID(LinearId);

			// Only IDs in AllowedContourUnits pass through. A resolved Id of 1003 is returned as
			// is, while an unknown LinearId, or one outside the list, gives 1002 under metric and
			// 3000 under imperial. Besides 1002 and 3000, the result can therefore be 1001, 1003
			// or 3001.
			return unitLinear != null && AllowedContourUnits.Contains(unitLinear.Id) ? unitLinear.Id : (MetricSelected ? DefaultLinearMeters : DefaultLinearFeet);
		}

		/// <summary>
		/// Convert a metre value to depth unit selection.
		/// </summary>
		/// <example> 1.0M -> 100cm @
		/// <see cref="DepthMetricUnits.Centimetres"/>
		/// </example>
		/// <param name="metre"></param>
		/// <returns>Metre value in selected depth unit.</returns>
		/// <see cref="DepthMetricUnits"/>
		/// <see cref="DepthImperialUnits"/>
		public static float FromMetreToDepthUnitValue(float metre)
		{
			// The factor depends on both MetricSelected and the matching depth selection, so the
			// same input gives different results as those settings change.
			float number = metre;

			if (MetricSelected)
			{
				switch (DepthMetricUnitSelection)
				{
					case DepthMetricUnits.Centimetres:
						// For example, 2.5 m gives 2500 with Millimetres selected and 250 with
						// Centimetres.
						number *= 100;
						break;
					case DepthMetricUnits.Millimetres:
						number *= 1000;
						break;
					case DepthMetricUnits.Metres:
						break;
				}
			}
			else
			{
				// Feet and Inches factors are per metre: 1 m gives 3.28084 ft or about 39.37 in.
				// An enum value outside the listed cases matches no case, and the input comes back
				// unchanged.
				switch (DepthImperialUnitSelection)
				{
					case DepthImperialUnits.Feet:
						number *= 3.28084f;
						break;
					case DepthImperialUnits.Inches:
						number *= 39.3700787f;
						break;
				}
			}

			return number;
		}

		/// <summary>
		/// Convert a value in the selected depth unit to metres.
		/// </summary>
		/// <param name="depthUnitValue">Value in selected depth unit.</param>
		/// <returns>Value in metres.</returns>
		public static float FromDepthUnitValueToMetre(float depthUnitValue)
		{
			// Inverse of FromMetreToDepthUnitValue, dividing by the same factors under the same
			// settings; the two must change together or values will drift on a round trip.
			float value = depthUnitValue;

			if (MetricSelected)
			{
				switch (DepthMetricUnitSelection)
				{
					case DepthMetricUnits.Centimetres:
						value /= 100;
						break;
					case DepthMetricUnits.Millimetres:
						value /= 1000;
						break;
					case DepthMetricUnits.Metres:
						break;
				}
			}
			else
			{
				switch (DepthImperialUnitSelection)
				{
					case DepthImperialUnits.Feet:
						value /= 3.28084f;
						break;
					case DepthImperialUnits.Inches:
						// For example, 10 in / 39.3700787 gives about 0.254 m; with float
						// division, a round trip may differ in the last digits.
						value /= 39.3700787f;
						break;
				}
			}

			return value;
		}

	}
}
