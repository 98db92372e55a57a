/*
 * Base contract for ribbon view models: the measurement mode and URL opening.
 */
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.RibbonState;

public interface IRibbonViewModel
{
    MeasurementMode Mode { get; }
    void OnBrowserOpenUrl(string url);
}
