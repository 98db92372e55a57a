/*
 * Row of the DebugMeasurement table recording a measurement's result text, optional date and mode,
 * plus a warning count and the warnings stored together in one text column.
 */
using SQLite;
using System;

namespace SolsaVel.Core.Database.Models
{
    [Table("DebugMeasurement")]
    public class DebugMeasurement : BaseItem
    {
        [Column("Result")]
        public string Result { get; set; }

        [Column("Date")]
        public DateTime? Date { get; set; }

        [Column("Mode")]
        public string Mode { get; set; }

        [Column("WarningCount")]
        public int WarningCount { get; set; }

        [Column("Warnings")]
        public string Warnings { get; set; }
    }
}
