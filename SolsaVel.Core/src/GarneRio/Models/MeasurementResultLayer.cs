/*
 * Holds one measurement layer: its mode, solver result, derived specific result, warnings and
 * display state, with change notification from its MvvmCross base. ApplyToolsAndSettings and
 * RebuildLegacySavedIssues each add or replace tools on Result and track whether anything changed.
 * In a finally block they then recompute SpecificResult, and from it both warning lists, through
 * the handler. Exceptions raised while tools are applied are logged rather than rethrown, so a
 * call can leave only part of its changes in place.
 */
using SytaRia.Model;
using MvvmCross.ViewModels;
using BravaFen;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Logging;

namespace SolsaVel.Core.GarneRio.Models;

public class MeasurementResultLayer : MvxNotifyPropertyChanged
{
    public MeasurementMode Mode	                { get; set; }
    public BravodexResult Result	                { get; set; }
    public BravodexSpecificResult SpecificResult	{ get; set; }
    public List<BravodexWarning> Warnings        { get; set; } = new ();
    public List<BravodexWarning> ConsolidatedWarnings { get; set; } = new ();
    public bool Visible		                    { get; set; } = true;
    public bool InProgress		                { get; set; } = false;
    public Anchor? Anchor		                { get; set; }
    public string Name                          { get; set; }

    public bool StickUsedInLayer                { get; set; }

    public float CutAndFillLevel                { get; set; }
    public float DepthLevel                     { get; set; }
    public string LayerColour                   { get; set; }

    /// <summary>
    /// Applies start-point selection, deep-link square-up, auto-completion and elevation
    /// interpolation, in that order. Only a changed start point or an added complete tool marks the
    /// warnings for recomputation.
    /// </summary>
    public void ApplyToolsAndSettings(IMeasurementResultHandler handler, IDeepLinkService deepLinkService)
    {
        var warningsModified = false;
        try
        {
            if (Result?.Paths?.Count > 0)
            {
                try
                {
                    // Compares the start point ID before and after auto-selection, and a different
                    // ID means the derived warnings are stale. A failure here is logged with the
                    // path and point counts, and the later steps still run.
                    var temp = Result?.StartPoint?.ID;
                    Result?.AutoSelectStartPoint();
                    warningsModified = temp != Result?.StartPoint?.ID;
                }
                catch (Exception ex)
                {
                    Logger.Singleton.LogException(ex);
                    Logger.Singleton.Error(nameof(ApplyToolsAndSettings), $"AutoSelectStartPoint failed with {ex.Message}. {Result?.Paths?.Count}, {Result?.Points?.Count}, {Result?.Points?.Count(x => x.IsDefaultPoint())}, {Result?.StartPoint?.ID}");
                }
            }

            var squareLevel = deepLinkService?.ActiveQuery?.SquareUpLevel;
            if (squareLevel.HasValue && squareLevel != SolsaVel.Core.DeepLink.Models.DeepLinkSquareUpLevel.None)
            {
                // The enum's integer value is used as a 1-based position, so level 1 picks
                // SquareUpStrengths[0] and level 2 picks [1]. The None level is excluded by the
                // check above.
                int index = (int)squareLevel.Value;
                Logger.Singleton.Warn(nameof(MeasurementResult), $"DeepLink Auto Square Up ({deepLinkService?.ActiveQuery?.SquareUpLevel}) is enabled - applying {MeasurementModeOptionSettings.SquareUpStrengths[index - 1]} square up.");
                Result?.AddTool(new BravodexSquareUpTool(MeasurementModeOptionSettings.SquareUpStrengths[index - 1]));
            }

            // True only with at least three default points, CanCompleteOrUndo set and
            // ErrorPercentage below 75. A null Points list makes the count null, and the
            // comparison is then false.
            var isEnoughToComplete =
                (Result?.Points?.Count(x => x.IsDefaultPoint()) > 2 && Result is
                {
                    CanCompleteOrUndo: true,
                    ErrorPercentage: < 75
                });

            bool isAutoComplete = MeasurementModeOptionSettings.IsAutoCompleteEnabled(Mode);
            bool isAutoCompleteClosed = deepLinkService?.ActiveQuery?.AutoStart == SolsaVel.Core.DeepLink.Models.DeepLinkAutoStart.ClosedShape;
            bool isSublayer = Result.IsSubLayer();
            bool isTarget = Mode == MeasurementMode.Target;

            // When completion comes from the mode setting, a closed-shape deep link or a
            // sub-layer, it needs enough points. Target mode completes regardless of the point
            // count.
            if ((isAutoComplete && isEnoughToComplete) ||
                (isAutoCompleteClosed && isEnoughToComplete) ||
                (isSublayer && isEnoughToComplete) ||
                isTarget)
            {
                Logger.Singleton.Info(nameof(MeasurementResult), $"Auto Complete is enabled - completing Measurement.");
                Result.AddTool(new BravodexCompleteTool(BravodexCompleteTool.CompleteModeEnum.Auto));
                warningsModified = true;
            }

            // The type check stops the interpolation tool from being added twice across repeated
            // calls, and adding it does not mark warnings as modified.
            if (MeasurementModeOptionSettings.TracePathElevation == MeasurementModeOptionSettings.TracePathElevationEnum.TrueHeight && !Result.HasToolOfType(typeof(BravodexFlightPointZInterpTool)))
            {
                Result.AddTool(new BravodexFlightPointZInterpTool());
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(MeasurementResultLayer), $"Error applying tools and settings -> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }
        finally
        {
            // Runs even after an exception, so changes made before the failure are still
            // reflected. SpecificResult is computed first because both warning lists are built
            // from it.
            if (warningsModified)
            {
                SpecificResult = handler.GetSpecificResult(Result, Mode);
                Warnings = handler.GetWarnings(Result, SpecificResult);
                ConsolidatedWarnings = handler.GetConsolidatedWarnings(Result, SpecificResult);
            }
        }
    }

    /// <summary>
    /// Repairs measurements saved in older forms and returns true when Result was changed.
    /// MeasurementResult.OnResultLoaded uses this value to decide whether to recalculate points.
    /// </summary>
    public bool RebuildLegacySavedIssues(IMeasurementResultHandler handler)
    {
        var warningsModified = false;
        try
        {
            // Datumpoint Case 
            if (Result?.DatumPoint?.BravodexPointType == BravaFen.BravodexPoint.BravodexPointTypeEnum.FlightPoint)
            {
                Logger.Singleton.Warn(nameof(MeasurementResult), $"Legacy Error - DatumPoint is a flight point. Correcting...");
                var defaultPoints = Result?.Points?.Where(x => x.IsDefaultPoint()).ToList();
                if (defaultPoints?.Count > 1)
                {
                    Logger.Singleton.Warn(nameof(MeasurementResult), $"Datum Point updated.");
                    Result.DatumPoint = defaultPoints[1];
                    warningsModified = true;
                }
            }

            if (Result?.HasToolOfType(typeof(BravodexMergePointsTool)) == true) // JoinSf Case
            {
                Logger.Singleton.Warn(nameof(MeasurementResult), $"Legacy Error - BravodexMergePointsTool found, replacing with JoinSF Complete Tool.");
                // The merge tool is removed before the JoinSF complete tool is added, so the two
                // tools are never present together.
                Result?.RemoveToolsOfType(typeof(BravodexMergePointsTool));
                Result?.AddTool(new BravodexCompleteTool(BravodexCompleteTool.CompleteModeEnum.JoinSF));
                warningsModified = true;
            }

            // A null Result makes this comparison false, so no tool is added and nothing is
            // flagged.
            if (Result?.HasToolOfType(typeof(BravodexSnapXYTool)) == false) // Snap XY Tool
            {
                Logger.Singleton.Warn(nameof(MeasurementResult), $"Adding SnapXY Tool.");
                Result?.AddTool(new BravodexSnapXYTool());
                warningsModified = true;
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(MeasurementResultLayer), $"Error rebuilding legacy saved measurement -> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }
        finally
        {
            if (warningsModified)
            {
                SpecificResult = handler.GetSpecificResult(Result, Mode);
                Warnings = handler.GetWarnings(Result, SpecificResult);
                ConsolidatedWarnings = handler.GetConsolidatedWarnings(Result, SpecificResult);
            }
        }

        return warningsModified;
    }

    /// <summary>
    /// A null Result reports false.
    /// </summary>
    public bool HasTool<T>() => Result?.HasToolOfType(typeof(T)) ?? false;

    /// <summary>
    /// Uses the same point-count and CanCompleteOrUndo test as the auto-complete check, but without
    /// the 75 percent error limit. A null Result or Points gives false.
    /// </summary>
    public bool CanBeCompleted()
    {
        var def = Result?.Points?.Count(x => x.IsDefaultPoint());
        return (def > 2 && Result?.CanCompleteOrUndo == true);
    }
}
