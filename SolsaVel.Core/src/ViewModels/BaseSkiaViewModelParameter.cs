/*
 * Carries measurement settings into a view model: mode, measurement type, optional anchor and the
 * current result. Each factory fills a different subset and leaves the rest at the defaults, which
 * are MultiPath, OpenShape and null.
 */
using SytaRia.Model;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.ViewModels
{
    public class BaseSkiaViewModelParameter
    {
        public MeasurementMode Mode { get; set; } = MeasurementMode.MultiPath;
        public MeasurementType MeasurementType { get; set; } = MeasurementType.OpenShape;
        public Anchor? Anchor { get; set; } = null;
        public MeasurementResult Current { get; set; } = null;

        public static BaseSkiaViewModelParameter FromMode(MeasurementMode mode) => new BaseSkiaViewModelParameter { Mode = mode };
        /// <summary>
        /// Returns the coach subtype, which adds no members, so only its runtime type sets it apart
        /// from the base.
        /// </summary>
        public static BaseSkiaViewModelParameter FromCoach(MeasurementMode mode, MeasurementResult current) => new CoachSkiaViewModelParameter { Mode = mode, Current = current };
        public static BaseSkiaViewModelParameter Inflate(MeasurementMode mode, MeasurementType type, MeasurementResult current, Anchor? anchor = null) => new BaseSkiaViewModelParameter { Mode = mode, Current = current, MeasurementType = type, Anchor = anchor };
    }
}
