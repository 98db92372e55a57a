/*
 * Matches measured points to the targets in a measurement and records a status for each target,
 * and also answers two small questions about visible layers and perimeter results. The load-result
 * overload clears its status list, runs the matching on the first result only, and then copies
 * that result's statuses into the list. Targets are checked in order against a single cursor into
 * the default points that only moves forward.
 */
using System.Linq;
using System.Numerics;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Target;
using BravaFen;

namespace SolsaVel.Core.Extensions;

public static class MeasurementResultExtensions
{
    /// <summary>
    /// Counts the visible layers and adds one if the measurement itself is visible, so one visible
    /// layer with a hidden measurement gives exactly one.
    /// </summary>
    public static bool HasSingleVisibleLayer( 
        this MeasurementResult? measurementResult)
        => measurementResult.Layers.Count(x => x.Visible) +
        (measurementResult.Visible ? 1 : 0) == 1;
    
    /// <summary>
    /// Null results or null layers count as not being perimeter results.
    /// </summary>
    public static bool HasPerimeterLayer(
        this MeasurementResult? measurementResult)
        => measurementResult?.Result?.IsPerimeterResult == true ||
        measurementResult?.Layers?
            .Any(x => x.Result?.IsPerimeterResult == true) == true;

    /// <summary>
    /// Check the status of targets inserted into the measurement
    /// </summary>
    /// <param name="result">Loaded Measurement</param>
    public static void ProcessTargetHits(
        this MeasurementLoadResult result)
    {
        // The list is cleared first, so a load with no results ends up empty and keeps no stale
        // statuses.
        result?.TargetStatus?.Clear();

        var primaryResult = result?.Results?.FirstOrDefault();
        if (primaryResult is null)
        {
            return;
        }

        primaryResult.ProcessTargetHits();

        if (primaryResult.TargetsStatus?.Any() == true)
        {
            result?.TargetStatus?.AddRange(primaryResult.TargetsStatus);
        }
    }

    /// <summary>
    /// Check the status of targets inserted into the measurement
    /// </summary>
    /// <param name="measurementResult">Measurement</param>
    public static void ProcessTargetHits(
        this MeasurementResult measurementResult)
    {
        var currentPointIndex = 0;
        var isTargetPointOutsideRange = false;

        var measurementPoints = measurementResult.Result.Points
            .Where(x => x.IsDefaultPoint()).ToList();

        foreach (var targetPoint in measurementResult.Result.TargetPoints)
        {
            var target = new Target
            {
                X = (float) targetPoint.XYZ[0], 
                Y = (float) targetPoint.XYZ[1],
                Radius = (float) targetPoint.TargetRadius
            };

            var targetPointInfo = new TargetPointInformation(target)
            {
                TargetBravodexPoint = targetPoint,
            };

            if (isTargetPointOutsideRange == false)
            {
                if (currentPointIndex < measurementPoints.Count)
                {
                    // The search resumes at the cursor, so a point is never used twice. If target
                    // A hits point 1, target B is searched from point 2.
                    for (; currentPointIndex < measurementPoints.Count; currentPointIndex++)
                    {
                        BravaFen.BravodexPoint measurementPoint =
                            measurementPoints[currentPointIndex];

                        if (targetPoint?.IsPointInsideTarget(measurementPoint) != true)
                        {
                            continue;
                        }

                        targetPointInfo.Status = true;
                        targetPointInfo.HitBravodexPoint = measurementPoint;
                        // The break skips the loop increment, so the cursor is moved past the hit
                        // point here.
                        currentPointIndex++;
                        break;
                    }
                }

                // A hit on the last point leaves Status true, so only an unmatched target is
                // marked false once the points run out.
                if (currentPointIndex >= measurementPoints.Count &&
                    !targetPointInfo.Status.GetValueOrDefault())
                {
                    targetPointInfo.Status = false;
                    isTargetPointOutsideRange = true;
                }
            }

            else
            {
                // After the first failed target, later targets stay unchecked and get a null
                // status.
                targetPointInfo.Status = null;
            }

            measurementResult.TargetsStatus.Add(targetPointInfo);
        }
    }
}
