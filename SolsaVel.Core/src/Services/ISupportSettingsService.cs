using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// This serivices provides access to state usefull for the support settings page.
    /// </summary>
    public interface ISupportSettingsService
    {
        /// <summary>
        /// These are settable, so the page can hand over the open measurement, its name and its
        /// background.
        /// </summary>
        MeasurementResult CurrentMeasurement { get; set; }

        string CurrentMeasurementName { get; set; }

        BackgroundImage CurrentBackground { get; set; }

        Task<string> GenerateSupportData();
    }
}
