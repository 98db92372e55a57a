/*
 * Shows the layers of a measurement result asynchronously using the supplied renderer.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.RibbonState.Services;

public interface IRibbonLayersService
{
    Task OnShowLayers(MeasurementResult currentResult, ISkiaRenderer renderer);
}
