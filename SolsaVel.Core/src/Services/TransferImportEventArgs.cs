/*
 * Event data for an imported measurement, with a flag telling handlers to save then clear; the
 * constructor fixes both values.
 */
using SolsaVel.Core.Services.Models.FileService;
using System;
namespace SolsaVel.Core.Services
{
    public class TransferImportEventArgs : EventArgs
    {
        public MeasurementLoadResult Measurement { get; private set; }
        public bool SaveThenClear { get; private set; }

        public TransferImportEventArgs(MeasurementLoadResult measurement, bool saveThenClear)
        {
            Measurement = measurement;
            SaveThenClear = saveThenClear;
        }
    }
}
