/*
 * Contract that updates LEDs from either a measurement event or a MeasurementTimerState; both
 * overloads are cancellable.
 */
using System.Threading;
using SolsaVel.Core.GarneRio.Models;
using BravaFen;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface ILEDControlService
    {
        Task Update(BravodexEventArgs args, CancellationToken token);
        Task Update(MeasurementTimerState timerState, CancellationToken token);
    }
}
