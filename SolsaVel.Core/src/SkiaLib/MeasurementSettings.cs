/*
 * Copies the mode, current result and optional anchor out of a view-model parameter into an object
 * whose properties are private init-only, so Inflate is the only shown way to fill them.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.ViewModels;
using SytaRia.Model;

namespace SolsaVel.Core.SkiaLib
{
    public class MeasurementSettings
    {
        public static MeasurementSettings Inflate(BaseSkiaViewModelParameter viewModelParameter) => new MeasurementSettings
        {
            Mode = viewModelParameter.Mode,
            Current = viewModelParameter.Current,
            Anchor = viewModelParameter.Anchor
        };

        public MeasurementMode Mode { get; private init; }
        public MeasurementResult Current { get; private init; }
        public Anchor? Anchor { get; private init; }
    }
}
