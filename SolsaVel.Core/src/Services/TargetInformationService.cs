/*
 * Walks a measured path through an ordered list of targets. SetTargetStatus loads the targets into
 * a linked list and marks the first non-skipped one as pending (Status false). ApplyTargetsTo
 * attaches a result, and CheckLatestPointAgainstTargets compares that result's latest default
 * point with the pending target. On a hit it records the point, moves on to the next non-skipped
 * target and shows a success hint for two seconds before showing the next distance.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using BravaFen;
using static SolsaVel.Core.SkiaLib.SkiaLibUtils;

namespace SolsaVel.Core.Services;

public class TargetInformationService : ITargetInformationService
{
    private BravodexResult _result;
    private readonly LinkedList<TargetPointInformation> _targetsStatus = new();
    private string _hintText = string.Empty;
    private TargetPointInformation _nextTargetToFind;

    public List<TargetPointInformation> GetTargetsStatus() => _targetsStatus.ToList();

    private string HintText
    {
        get => _hintText;
        set
        {
            // Subscribers are only notified when the text actually changes. DisplaySuccess sets
            // this from a Task.Run task, so the event may fire on a worker thread.
            if (string.Equals(value, _hintText)) return;
            _hintText = value;
            OnHintTextChange?.Invoke(this, value);
        }
    }

    /// <summary>
    /// Each target must be hit or skipped. An empty list counts as finished, because All returns
    /// true on no elements.
    /// </summary>
    public bool Finished => _targetsStatus?.All(x => x.Status.GetValueOrDefault() || x.SkipDuringMeasurement) == true;
    public bool InHitTargetZone { get; private set; }
    public BravodexEdge PointToTargetEdge { get; private set; }

    public EventHandler<string> OnHintTextChange { get; set; }

    public void ResetTargetsStatus() => _targetsStatus.Clear();

    public void SetTargetStatus(List<global::SolsaVel.Core.Services.Models.Target.Target> targets)
    {
        PointToTargetEdge = null;
        ResetTargetsStatus();
        foreach (var info in targets.Select(target => new TargetPointInformation(target)))
            _targetsStatus.AddLast(info);
        
        // If every target is skipped, this is null and distances fall back to 0.
        _nextTargetToFind = _targetsStatus.FirstOrDefault(x => x.SkipDuringMeasurement == false);
        if (_nextTargetToFind != null)
            _nextTargetToFind.Status = false;
    }

    public void ApplyTargetsTo(BravodexResult result = null)
    {
        _result = result;
        // A null result clears _result, which turns later checks into no-ops. A result that
        // already has target points is kept but gets no new targets.
        if (_result == null || _result.TargetPoints.Count > 0) return;
        _result.AddTargetPoints(_targetsStatus.Select(x => x.TargetBravodexPoint).ToList());
        _result.CalculatePoints(false);
    }

    public void CheckLatestPointAgainstTargets()
    {
        if (_result == null || _result.Points.Count == 0) return;
        var point = _result.Points.Last(x => x.IsDefaultPoint());
        // This is measured before the hit test, so the hint shows the distance to the target still
        // pending.
        var prevDistance = GetNextTargetDistance(point);
        
        HintText = Finished == false
            ? string.Format(Localisation.Setting_Out_Next_Target, SkiaLibUtils.GetLengthText(prevDistance, false, false, 0, MeasuringUnitsSettings.DynamicUnit))
            : Localisation.Setting_Out_End;
        
        InHitTargetZone = _nextTargetToFind?.TargetBravodexPoint?.IsPointInsideTarget(point) == true;
        if (!InHitTargetZone) return;
   
        _nextTargetToFind.Status = true;
        _nextTargetToFind.HitBravodexPoint = point;

        var prevTarget = _nextTargetToFind.TargetBravodexPoint;
        // Find locates the current target's node, and the forward search for the next target
        // starts there.
        var node = _targetsStatus?.Find(_nextTargetToFind);
        _nextTargetToFind = GetNextTarget(node);
        if (_nextTargetToFind != null)
            _nextTargetToFind.Status = false;
        // Measured from the hit target rather than the measured point. This also re-points
        // PointToTargetEdge from that target to the new one.
        var nextDistance = GetNextTargetDistance(prevTarget);
        // Not awaited, so the check returns before the two-second delay.
        Task.Run(() => DisplaySuccess(Finished == false ? nextDistance : null));
    }

    private double GetNextTargetDistance(BravodexPoint currentPosition)
    {
        if (_nextTargetToFind?.TargetBravodexPoint == null)
            return 0;

        PointToTargetEdge = new BravodexEdge()
        {
            Start = currentPosition,
            End = _nextTargetToFind?.TargetBravodexPoint
        };

        var cur = currentPosition.XYZ.ToVector2();
        var next = _nextTargetToFind?.TargetBravodexPoint?.ToVector2() ?? Vector2.Zero;
        // Planar distance, for example (0,0) to (3,4) gives 5.
        return Vector2.Distance(cur, next);
    }

    private TargetPointInformation GetNextTarget(LinkedListNode<TargetPointInformation> node)
    {
        if (node == null)
            return null;
        // Starting at node.Next excludes the target just hit.
        for (var next = node.Next; next != null; next = next.Next)
        {
            if (next.Value.SkipDuringMeasurement == false)
                return next.Value;
        }

        return null;
    }

    private async Task DisplaySuccess(double? nextDistance = null)
    {
        HintText = Localisation.Setting_Out_Skia_Target_Hit_Prompt;
        await Task.Delay(TimeSpan.FromSeconds(2));
        HintText = nextDistance.HasValue
            ? string.Format(Localisation.Setting_Out_Hit_Target, SkiaLibUtils.GetLengthText(nextDistance.Value, false, false, 0, MeasuringUnitsSettings.DynamicUnit))
            : Localisation.Setting_Out_End;
    }
}
