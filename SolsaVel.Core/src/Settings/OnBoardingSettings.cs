/*
 * Keeps the onboarding state in static properties that read a stored preference once into a
 * nullable cache field and write back only when the value changes. OnBoardingStage is stored as an
 * int. When it reads as None but the units-selected or finished flag is set, it is treated as
 * Finish. OnBoardingSelection goes straight to the service on each access, and OnBoardingChoice
 * lives only in memory. Reset and AppendSettings cover the same four stored values.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Logging;
using MvvmCross;
using System.Text;
using SolsaVel.Core.ViewModels.OnBoarding;

namespace SolsaVel.Core.Settings
{
	public static class OnBoardingSettings
	{
		/// <summary>
		/// Resolved from the MvvmCross IoC container on first use, so the service must be
		/// registered before any property here is first read or set.
		/// </summary>
		private static IPreferencesService _preferencesService;
		private static IPreferencesService Preferences => _preferencesService ?? (_preferencesService = Mvx.IoCProvider.Resolve<IPreferencesService>());

		private static bool? _hasSelectedUnits;
		private static bool? _selectedImperialUnits;
		private static bool? _onBoardingDidSkipPractice;
		private static Stage? _onBoardingStage;
		private static bool? _hasFinishedOnBoarding;
		private static bool? _ignoreOnBoardingStageOnStartup;

		public static bool HasSelectedUnits
		{
			get 
			{
				// A null cache means the preference has not been read yet; after the first read,
				// the stored value is not consulted again until Reset nulls the field.
				if (!_hasSelectedUnits.HasValue)
					_hasSelectedUnits = Preferences.Get("HasSelectedUnits", false);
				
				return _hasSelectedUnits.Value;
			}
			set 
			{
				// Because the comparison is against the nullable cache, the first set after
				// startup always writes, even when the stored value is equal, since null never
				// equals a bool.
				if (_hasSelectedUnits != value)
				{
					_hasSelectedUnits = value;
					Preferences.Set("HasSelectedUnits", value);
				}
			}
		}

		public static bool SelectedImperialUnits
		{
			get 
			{
				if (!_selectedImperialUnits.HasValue)
					_selectedImperialUnits = Preferences.Get("SelectedImperialUnits", false);

				return _selectedImperialUnits.Value;
			}
			set 
			{
				if (_selectedImperialUnits != value)
				{
					_selectedImperialUnits = value;
					Preferences.Set("SelectedImperialUnits", value);
				}
			}
		}

		public static bool OnBoardingDidSkipPractice
		{
			get 
			{
				if (!_onBoardingDidSkipPractice.HasValue)
					_onBoardingDidSkipPractice = Preferences.Get("OnBoardingDidSkipPractice", false);

				return _onBoardingDidSkipPractice.Value;
			}
			set 
			{
				if (_onBoardingDidSkipPractice != value)
				{
					_onBoardingDidSkipPractice = value;
					Preferences.Set("OnBoardingDidSkipPractice", value);
				}
			}
		}

		public static Stage OnBoardingStage
		{
			get 
			{
				// With nothing stored, the default (int)Stage.None, which is 0, is read.
				if (!_onBoardingStage.HasValue)
					_onBoardingStage = (Stage)Preferences.Get("OnBoardingStage", (int)Stage.None);


				// This is a safety first approach to calling OnBoardingStage = Stage.None.
				// If we have finished onboarding for whatever reason, it should always take priority.
				if (_onBoardingStage == Stage.None && (HasSelectedUnits || HasFinishedOnBoarding))
				{
					// The Finish override changes only the cache, not the stored int. For example,
					// after Reset with HasFinishedOnBoarding still true, the stage reads None from
					// storage and is reported as Finish. Reading the stage can also trigger the
					// first reads of HasSelectedUnits and HasFinishedOnBoarding.
					Logger.Singleton.Warn(nameof(OnBoardingSettings), "OnBoardingStage is set to NONE but we appear to have finished. Setting finished to be safe.");
					_onBoardingStage = Stage.Finish;
				}

				return _onBoardingStage.Value;
			}
			set 
			{
				// Setting None while either flag is true is stored, but the getter will still
				// report Finish.
				if (_onBoardingStage != value)
				{
					_onBoardingStage = value;
					Preferences.Set("OnBoardingStage", (int)value);
				}
			}
		}

        public static bool HasFinishedOnBoarding
		{
			get 
			{
				if (!_hasFinishedOnBoarding.HasValue)
					_hasFinishedOnBoarding = Preferences.Get("HasFinishedOnBoarding", false);

				return _hasFinishedOnBoarding.Value;
			}
			set
			{
				if (_hasFinishedOnBoarding != value)
				{
					_hasFinishedOnBoarding = value;
					Preferences.Set("HasFinishedOnBoarding", value);
				}
			}
		}

		public static bool IgnoreOnBoardingStageOnStartup
		{
			get
			{
				if (!_ignoreOnBoardingStageOnStartup.HasValue)
					_ignoreOnBoardingStageOnStartup = Preferences.Get("IgnoreOnBoardingStageOnStartup", false);

				return _ignoreOnBoardingStageOnStartup.Value;
			}
			set
			{
				if(_ignoreOnBoardingStageOnStartup != value)
				{
					_ignoreOnBoardingStageOnStartup = value;
					Preferences.Set("IgnoreOnBoardingStageOnStartup", value);
				}
			}
		}

		/// <summary>
		/// Not backed by preferences, so it starts at None each time the process starts.
		/// </summary>
		public static OnBoardingChoiceEnum OnBoardingChoice { get; set; }

		public static OnBoardingFlowType OnBoardingSelection
		{
			// No cache: every get and set goes straight to the service, keyed by the property
			// name, with Unknown as the default.
			get => (OnBoardingFlowType)Preferences.Get(nameof(OnBoardingSelection), (int)OnBoardingFlowType.Unknown);
			set => Preferences.Set(nameof(OnBoardingSelection), (int)value);
		}

		/// <summary>
		/// HasFinishedOnBoarding and IgnoreOnBoardingStageOnStartup keep both their cache and
		/// stored value. The literal keys used by the getters equal these nameof values, so a
		/// rename must update both.
		/// </summary>
		public static void Reset()
		{
			_hasSelectedUnits = null;
			_selectedImperialUnits = null;
			_onBoardingStage = null;
			_onBoardingDidSkipPractice = null;

			Preferences.Remove(nameof(HasSelectedUnits));
			Preferences.Remove(nameof(SelectedImperialUnits));
			Preferences.Remove(nameof(OnBoardingStage));
			Preferences.Remove(nameof(OnBoardingDidSkipPractice));
		}

		public static void AppendSettings(StringBuilder sb)
		{
			sb.AppendLine($"{nameof(HasSelectedUnits)}: {HasSelectedUnits}");
			sb.AppendLine($"{nameof(SelectedImperialUnits)}: {SelectedImperialUnits}");
			sb.AppendLine($"{nameof(OnBoardingStage)}: {OnBoardingStage}");
			sb.AppendLine($"{nameof(OnBoardingDidSkipPractice)}: {OnBoardingDidSkipPractice}");
		}


		// Order of stages are important.
		// This order will determine frankly what gets matched when the user fails the onboarding mechanism
		// This is what we call EMERGENCY cases for onboarding. The order represents the likelyhood and importance of the screens listed.
		public enum Stage
		{
			// This will only occur on first time loads.
			None = 0,

			// Have you used the device before
			// Before any permissions form.
			HaveYouUsed,

			// The intro screen for users who announce they have not used the device
			MoasureOne,

			// Permissions
			Permissions,

			// Connect Device
			ConnectDevice,

			// Turn On Method
			TurnOnMethod,

			// Reference Point
			ReferencePoint,

			/// <summary>
			/// Stages are stored as their int value, counted up from None = 0 in declaration order,
			/// so inserting or reordering members changes which stage a saved number maps to; only
			/// Finish has a fixed value, 1000.
			/// </summary>
			HowToMeasureOne,
			HowToMeasureTwo,
			HowToMeasureThree,
			HowToMeasureFour,
			HowToMeasureFive,
			HowToMeasureSix,
			HowToMeasureSeven,
			AlmostFinished,

			Units,
			TimerBar,
			Tutorials,
			ConsolidatedModes,
			Paths,
			Layers,
			Measurement_Guide, 
			Measurement_Practice,
			TipVideo_TurnOn,
			TipVideo_ReferencePoint,
			TipVideo_PlacingBravodex_Intro,
			TipVideo_PlacingBravodex_Gently,
			TipVideo_MoveQuickly,
			TipVideo_Pause,
			TipVideo_Accuracy,
			TipVideo_Obstacles,
			TipVideo_TakeTime,
			TipVideo_RequestSupport,

			// Mark OnBoarding as finished.
			Finish = 1000,
		}

		public enum Stage_NewOnBoarding { MoveQuickly, Pause, BeGentle, ReferencePoint, OnAndOff }

		public enum OnBoardingChoiceEnum
		{
			None,
			CompletelyNew,
			NewToPRO,
			NotNew,
			NoModule,
		}
	}
}
