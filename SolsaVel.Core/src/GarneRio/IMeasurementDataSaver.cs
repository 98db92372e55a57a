/*
 * Contract that saves the last measurement from a BravodexEngine to a file. It exposes the saving
 * state, whether data is ready, the file path and a TaskCompletionSource for completion.
 */
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using BravaFen;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementDataSaver
    {
        bool IsSaving { get; }
        bool HasDataReady { get; }
        string PathToLastMeasurementFile { get; }

        TaskCompletionSource<bool> CompletionSource { get; }

        void SaveLastMeasurementToFile(MeasurementMode mode, BravodexEngine engine);
    }
}
