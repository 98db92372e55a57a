/*
 * Holds status for a list of targets, checks the latest point against them and applies them to a
 * BravodexResult. It also raises hint-text changes through OnHintTextChange and exposes Finished
 * and InHitTargetZone.
 */
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.SkiaLib;
using SytaRia.Model;
using BravaFen;

namespace SolsaVel.Core.Services.Interfaces
{
    public interface ITargetInformationService
    {
        bool Finished { get; }
        bool InHitTargetZone { get; }

        EventHandler<string> OnHintTextChange { get; set; }

        BravodexEdge PointToTargetEdge { get; }

        void ResetTargetsStatus();

        void SetTargetStatus(List<Target> targets);

        void ApplyTargetsTo(BravodexResult? result = null);

        void CheckLatestPointAgainstTargets();

        List<TargetPointInformation> GetTargetsStatus();
    }
}
