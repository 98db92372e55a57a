/*
 * Contract for the deep-link flow. It checks whether a link string will be processed, processes
 * it, holds the ActiveQuery, and handles finished measurements.
 */
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.DeepLink
{
    public interface IDeepLinkService
    {
        DeepLinkQuery ActiveQuery { get; set; }
        bool IsActive { get; }

        bool WillProcess(string deepLink);
        Task Process(string deepLink);

        Task OnMeasurementFinished(MeasurementResult result, FloorPlanEventArgs args);
    }
}
