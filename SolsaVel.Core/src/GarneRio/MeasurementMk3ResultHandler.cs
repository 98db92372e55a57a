/*
 * Turns a raw engine result into a MeasurementResult for a measurement mode by picking the
 * mode-specific result, merging and supplementing warnings, and building a consolidated warning
 * list. GetResult drives the others: it optionally recalculates an in-progress result with
 * auto-ignore, then calls GetSpecificResult, GetWarnings and GetConsolidatedWarnings, the last of
 * which calls GetWarnings again on its own. Each public method catches its own exceptions, logs
 * them and returns null or an empty list, so callers get no exceptions but must handle a null
 * result.
 */
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using BravaFen;
using BravaFen.Utils;

namespace SolsaVel.Core.GarneRio
{
    public class MeasurementMk3ResultHandler : IMeasurementResultHandler
    {
        private readonly IDeepLinkService _deepLinkService;
        private readonly IMeasurementTrackingService _measurementTrackingService;

        public MeasurementMk3ResultHandler(IDeepLinkService deepLinkService, IMeasurementTrackingService measurementTrackingService)
        {
            _deepLinkService = deepLinkService;
            _measurementTrackingService = measurementTrackingService;
        }

        public MeasurementResult GetResult(MeasurementMode mode, BravodexResult result, bool inProgress = false)
        {
            try
            {
                // A null result, or one with null or zero points, yields null rather than an empty
                // MeasurementResult.
                if ((result != null) && (result.Points?.Count > 0))
                {
                    // Auto-ignore is on if either the per-mode setting or the active deep link
                    // query asks for it; a missing service or query counts as off.
                    bool autoIgnoreEnabled = MeasurementModeOptionSettings.IsAutoIgnoreEnabled(mode) || _deepLinkService?.ActiveQuery?.AutoIgnore == true;
                    // Only in-progress results are recalculated here; a final result is used as
                    // the engine produced it.
                    if ((autoIgnoreEnabled) && (inProgress))
                    {
                        // These calls act on the passed result object itself, the same object
                        // stored in Result below, so the caller's result is changed too.
                        result.ResetAutoIgnore();
                        result.FlagAutoIgnore = true;
                        result.CalculatePoints(false);
                    }

                    MeasurementResult toReturn = new MeasurementResult();
                    toReturn.Mode = mode;
                    toReturn.Result = result;
                    // The specific result is computed before both warning lists because each of
                    // them reads its warnings.
                    toReturn.SpecificResult = GetSpecificResult(result, mode);
                    toReturn.Warnings = GetWarnings(result, toReturn.SpecificResult);
                    // Builds its warnings afresh through GetWarnings instead of reusing Warnings
                    // above, so the tracking service is asked a second time.
                    toReturn.ConsolidatedWarnings = GetConsolidatedWarnings(result, toReturn.SpecificResult);

                    return toReturn;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                // Any exception from the steps above ends in a logged error and a null result, the
                // same as having no points.
                Logger.Singleton.Error(nameof(MeasurementMk3ResultHandler), $"Error getting Bravodex Result for type {mode} - InProgress={inProgress}");
                Logger.Singleton.LogSilentException(exception);
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null result and turns any exception from the engine into a logged
        /// null.
        /// </summary>
        public BravodexSpecificResult GetSpecificResult(BravodexResult result, BravodexSpecificResultTypesEnum resultType)
        {
            try
            {
                return result?.GetBravodexSpecificResult(resultType);
            }
            catch (Exception exception)
            {
                Logger.Singleton.Error(nameof(MeasurementMk3ResultHandler), $"Error getting Specific result for type {resultType} - {exception.Message}");
                Logger.Singleton.LogSilentException(exception);
                return null;
            }
        }

        /// <summary>
        /// Maps a measurement mode to the engine's specific-result type. Modes not listed in the
        /// switch yield null, for example CableRun maps to Piperun, DigitalLevel to Angular and Arc
        /// to Circle.
        /// </summary>
        public BravodexSpecificResult GetSpecificResult(BravodexResult result, MeasurementMode mode)
        {
            try
            {
                BravodexSpecificResultTypesEnum? selectedResult = null;

                switch (mode)
                {
                    case MeasurementMode.Object:
                    case MeasurementMode.Space:
                    case MeasurementMode.HeightDifference:
                    case MeasurementMode.Thickness:
                        selectedResult = BravodexSpecificResultTypesEnum.P2P;
                        // Space mode returns the P2P result with the Space result's warnings
                        // appended to its own list; if the P2P result has no warning list, the
                        // Space warnings are dropped.
                        if (mode == MeasurementMode.Space)
                        {
                            BravodexSpecificResult msr = result.GetBravodexSpecificResult(selectedResult.Value);
                            BravodexSpecificResult spaceWarnings = result.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.Space);
                            if (spaceWarnings?.Warnings != null)
                                msr.Warnings?.AddRange(spaceWarnings.Warnings);
                            return msr;
                        }
                        break;
                    case MeasurementMode.CableRun:
                        selectedResult = BravodexSpecificResultTypesEnum.Piperun;
                        break;
                    case MeasurementMode.AngleBetweenLines:
                    case MeasurementMode.AngleBetweenSurfaces:
                    case MeasurementMode.DigitalLevel:
                        selectedResult = BravodexSpecificResultTypesEnum.Angular;
                        break;
                    case MeasurementMode.HorizontalLevel:
                    case MeasurementMode.HorizontalLevelAndDistance:
                    case MeasurementMode.VerticalLevel:
                    case MeasurementMode.VerticalLevelAndDistance:
                    case MeasurementMode.Gradient:
                    case MeasurementMode.GradientAndDistance:
                    case MeasurementMode.RiseAndRun:
                        selectedResult = BravodexSpecificResultTypesEnum.Gradient;
                        break;
                    case MeasurementMode.Circle:
                    case MeasurementMode.Arc:
                        selectedResult = BravodexSpecificResultTypesEnum.Circle;
                        break;
                    case MeasurementMode.Draw2D:
                    case MeasurementMode.Draw3D:
                    case MeasurementMode.Trace:
                    case MeasurementMode.MultiPath:
                        // Drawing modes get an area result only when the result says an area
                        // should be shown; otherwise selectedResult stays null and the method
                        // returns null.
                        if (result.DisplayArea())
                            selectedResult = BravodexSpecificResultTypesEnum.PolygonArea;
                        break;
                }

                return (selectedResult != null) ? result.GetBravodexSpecificResult(selectedResult.Value) : null;
            }
            catch (Exception exception)
            {
                Logger.Singleton.Error(nameof(MeasurementMk3ResultHandler), $"Error getting Specific result for type {mode} - {exception.Message}");
                Logger.Singleton.LogSilentException(exception);
                return null;
            }
        }

        /// <summary>
        /// Collects warnings in a fixed order: the result's own warnings, then the specific
        /// result's, then up to two generated tips. Null inputs contribute nothing.
        /// </summary>
        public List<BravodexWarning> GetWarnings(BravodexResult result, BravodexSpecificResult specificResult)
        {
            try
            {
                List<BravodexWarning> allWarnings = new List<BravodexWarning>();

                if (result?.Warnings != null)
                    allWarnings.AddRange(result.Warnings);
                if (specificResult?.Warnings != null)
                    allWarnings.AddRange(specificResult.Warnings);

                // Example: a closed shape with ErrorPercentage 12 and the start/finish error
                // option on for its mode gets a VeryLargeError tip, while 9.5 or an open shape
                // gets none. The mode here comes from the result itself, not from the mode passed
                // to GetResult.
                if ((result?.IsClosedShape == true) && (result?.ErrorPercentage >= 10) && (MeasurementModeOptionSettings.IsShowStartFinishErrorEnabled(result.Mode.ToMeasurementMode())))
                    allWarnings.Add(new BravodexWarning { Level = BravodexWarning.WarningLevel.Tip, LevelDetail = 0, WarningType = BravodexWarning.BravodexWarningType.VeryLargeError });

                // The tracking service receives the list built so far, including any
                // VeryLargeError tip added just above.
                if (_measurementTrackingService.RequestSupportTipRequired(allWarnings))
                    allWarnings.Add(new BravodexWarning { Level = BravodexWarning.WarningLevel.Tip, LevelDetail = 0, WarningType = BravodexWarning.BravodexWarningType.ReqSupportTip });

                return allWarnings;
            }
            catch (Exception exception)
            {
                Logger.Singleton.Error(nameof(MeasurementMk3ResultHandler), "Error getting Warnings " + exception.Message);
                Logger.Singleton.LogSilentException(exception);
                // A failure anywhere returns an empty list, dropping any warnings already
                // collected.
                return new List<BravodexWarning>();
            }
        }

        /// <summary>
        /// Returns the output of ConsolidateAndSort on a fresh GetWarnings list, or an empty list
        /// when there are no warnings or an error occurs, so the result is never null.
        /// </summary>
        public List<BravodexWarning> GetConsolidatedWarnings(BravodexResult result, BravodexSpecificResult specificResult)
        {
            try
            {
                List<BravodexWarning> list = new List<BravodexWarning>();

                var allWarnings = GetWarnings(result, specificResult);

                if ((allWarnings != null) && (allWarnings.Count() > 0))
                    list.AddRange(allWarnings.ConsolidateAndSort());

                return list;
            }
            catch (Exception exception)
            {
                Logger.Singleton.Error(nameof(MeasurementMk3ResultHandler), "Error getting Consolidated Warnings " + exception.Message);
                Logger.Singleton.LogSilentException(exception);
                return new List<BravodexWarning>();
            }
        }
    }
}
