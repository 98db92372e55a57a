/*
 * Maps the MeasurementTag table, whose two nullable integer columns, Measurement and Tag, link a
 * measurement to a tag.
 */
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    [Table("MeasurementTag")]
    public class MeasurementTag : BaseItem
    {
        [Column("Measurement")]
        public int? Measurement { get; set; }

        [Column("Tag")]
        public int? Tag { get; set; }
    }
}
