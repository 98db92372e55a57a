using SolsaVel.Core.GarneRio.Models;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.GarneRio.Post
{
    /// <summary>
    /// Interface that provides a way to display post-processed information
    /// Allows for future support of other schemas/libraries that generate the output needed
    /// </summary>
    public interface IMeasurementPostProcessingBridge
    {
        /// <summary>
        /// Raised when a floor plan is built; failures raise OnFloorplanFailed with a string
        /// message instead.
        /// </summary>
        event EventHandler<FloorPlanEventArgs> OnFloorplanReady;
        event EventHandler<string> OnFloorplanFailed;

        event EventHandler OnCalculationReady;

        #region Replay properties and methods

        /// <summary>
        /// Replay steps through the points of a measurement; CurrentPoint is settable directly as
        /// well as through Prev and Next.
        /// </summary>
        bool ReplayActive { get; set; }
        int TotalPoints { get; }
        int CurrentPoint { get; set; }

        /// <summary>
        /// Prev and Next move CurrentPoint one step within the TotalPoints points.
        /// </summary>
        void Prev();
        void Next();

        #endregion

        #region Processing

        /// <summary>
        /// Returns nothing; results reach callers only through the events above.
        /// </summary>
        void ProcessMeasurement(MeasurementResult measurementResult);

        /// <summary>
        /// Awaitable form that hands back the same FloorPlanEventArgs type the ready event carries.
        /// </summary>
        Task<FloorPlanEventArgs> GenerateFloorplanAsync(MeasurementResult measurementResult);

        #endregion
    }
}
