/*
 * Starts the take-measurement and add-room flows and raises OnMeasurementResult with a
 * TakeMeasurementResult; InMeasurement is read-only.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.ViewModels.Measurement;
using SkiaSharp;

namespace SolsaVel.Core.Services
{
    public interface IMeasurementOnBoardingService
    {
        event EventHandler<TakeMeasurementResult> OnMeasurementResult;

        bool InMeasurement { get; }

        /// <summary>
        /// currentResultForLayers defaults to null when no existing result is passed in.
        /// </summary>
        Task GoToTakeMeasurementForMode(MeasurementMode mode, MeasurementType type, MeasurementResult currentResultForLayers = null);

        Task GoToAddRoomFlow(SytaRia.Model.Anchor doorAnchor, MeasurementResult currentResult);
    }
}
