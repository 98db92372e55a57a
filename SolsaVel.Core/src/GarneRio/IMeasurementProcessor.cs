/*
 * Contract that is started with a BravodexEngine and then given DataCommandEventArgs and an
 * interval through Process.
 */
using SolsaVel.Core.Bluetooth.Models;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementProcessor
    {
        event EventHandler<UnhandledExceptionEventArgs> OnError;

        void Start(BravaFen.BravodexEngine engine);
        void Stop();

        void Process(DataCommandEventArgs e, double interval);
    }
}
