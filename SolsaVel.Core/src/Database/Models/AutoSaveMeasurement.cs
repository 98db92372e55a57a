/*
 * Row of the AutoSaveMeasurement table for an auto-saved measurement. It holds a name, result
 * text, an optional date and a mode, with base and sub layers kept as text in the BaseLayer and
 * SubLayers columns.
 */
using System;
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    [Table("AutoSaveMeasurement")]
    public class AutoSaveMeasurement : BaseItem
    {
        [Column("Name")]
        public string Name { get; set; }

        [Column("Result")]
        public string Result { get; set; }

        [Column("Date")]
        public DateTime? Date { get; set; }

        [Column("Mode")]
        public string Mode { get; set; }

        [Column("BaseLayer")]
        public string BaseLayerJson { get; set; }

        [Column("SubLayers")]
        public string SubLayersJson { get; set; }

    }
}
