/*
 * Maps the Tag table. IsCustom reads the "Custom" column, while the column named "IsCustom" feeds
 * ObsoleteCustom.
 */
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    [Table("Tag")]
    public class Tag : BaseItem
    {
        [Column("Name")]
        public string Name { get; set; }

        [Column("Custom")]
        public bool IsCustom { get; set; }

        [Column("IsCustom")]
        public bool ObsoleteCustom { get; set; }
    }
}
