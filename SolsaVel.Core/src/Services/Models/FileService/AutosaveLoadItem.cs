/*
 * Wraps an autosaved measurement as a load-list entry, taking its name and dates from that
 * measurement; a null measurement yields a null name and null dates.
 */
using SolsaVel.Core.Database.Models;
using System;

namespace SolsaVel.Core.Services.Models.FileService
{
    public class AutosaveLoadItem : BaseLoadItem
    {
        public AutoSaveMeasurement Measurement { get; }

        public override string Name => Measurement?.Name;

        public override DateTime? Date { get; protected set; }

        public override DateTime? CreatedAt => Measurement?.Date;

        public override DateTime? LastModified => Measurement?.Date;

        public AutosaveLoadItem(AutoSaveMeasurement measurement)
        {
            Measurement = measurement;
            // Date is copied once here, so a later change to the measurement's Date is not seen by
            // Date, while CreatedAt and LastModified read it live.
            Date = Measurement?.Date;
        }
    }
}
