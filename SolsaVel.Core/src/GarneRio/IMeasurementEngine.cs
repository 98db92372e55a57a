/*
 * Contract for a measurement engine. It has a cancellable Start per mode that returns a bool, a
 * Stop, path type selection, and events for measurement data, errors and restarts.
 */
using System.Threading;
using SolsaVel.Core.GarneRio.Models;
using BravodexPath = BravaFen.BravodexPath;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementEngine
    {
        event EventHandler<BravaFen.BravodexEventArgs> OnMeasurementEvent;
        event EventHandler<UnhandledExceptionEventArgs> OnError;
        event EventHandler OnRestart;

        Task<bool> Start(MeasurementMode mode, CancellationToken token);
        Task Stop();

        void SetPathType(BravodexPath.BravodexPathType pathType);
    }
}
