/*
 * Base for soft-deleted rows: Archive marks a row deleted and stamps the date, and Restore clears
 * both values, so the row itself stays in its table.
 */
using System;
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    public abstract class DeletableItem : BaseItem
    {
        [Column("DeletedOn")]
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// IsDeleted is stored in the Deleted column, while ObsoleteDeleted is the property mapped
        /// to the IsDeleted column.
        /// </summary>
        [Column("Deleted")]
        public bool? IsDeleted { get; set; }
        [Column("IsDeleted")]
        public bool ObsoleteDeleted { get; set; } = false; // Let SQLite_Net migrate away from this

        public void Archive(DateTime date)
        {
            IsDeleted = true;
            DeletedOn = date;
        }

        public void Restore() 
        {
            IsDeleted = false;
            DeletedOn = null;
        }
    }
}
