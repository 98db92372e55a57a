/*
 * Pairs a Target with its BravodexPoint form, a hit point and a nullable status. It converts to
 * and from SerialisableTargetPoint, which holds the target point as JSON text through
 * ExportTargetPoint and ImportTargetPoint. Targets at the origin are flagged to be skipped.
 */
using BravaFen;
using WW.Math;

namespace SolsaVel.Core.Services.Models.Target
{
    public class TargetPointInformation
    {
        public Target TargetInformation;

        public BravodexPoint TargetBravodexPoint;

        public BravodexPoint HitBravodexPoint;

        public bool? Status;

        /// <summary>
        /// A target counts as zero when both X and Y are approximately 0 according to
        /// MathUtil.AreApproxEqual.
        /// </summary>
        public bool SkipDuringMeasurement => IsZeroTarget();

        public TargetPointInformation(Target target)
        {
            TargetInformation = target;
            // Status and HitBravodexPoint stay unset.
            TargetBravodexPoint = BravodexPoint.CreateTargetPoint(new double[] { target.X, target.Y }, target.Radius);

        }

        public TargetPointInformation(SerialisableTargetPoint target)
        {
            TargetInformation = target.TargetInformation;
            // HitBravodexPoint is not serialised, so it is null after a round trip through
            // SerialisableTargetPoint.
            TargetBravodexPoint = BravodexPoint.ImportTargetPoint(target.PointJson);
            Status = target.Status;
        }

        bool IsZeroTarget() => MathUtil.AreApproxEqual(TargetInformation.X, 0f) && MathUtil.AreApproxEqual(TargetInformation.Y, 0f);
    }

    public class SerialisableTargetPoint
    {
        public Target TargetInformation;

        public string PointJson;

        public bool? Status;

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public SerialisableTargetPoint()
        {

        }

        public SerialisableTargetPoint(TargetPointInformation target)
        {
            TargetInformation = target.TargetInformation;
            PointJson = target.TargetBravodexPoint.ExportTargetPoint();
            Status = target.Status;
        }
    }
}
