/*
 * Common base for table rows, giving each an auto-incremented, nullable integer primary key ID.
 */
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    public abstract class BaseItem
    {
        [PrimaryKey, AutoIncrement, Column("ID")]
        public int? ID { get; set; }
    }
}
