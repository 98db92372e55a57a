using System;
using Newtonsoft.Json;
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    [Table("Grouping")]
    public class Grouping : DeletableItem
    {
        [Column("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds another Grouping's ID and may be null.
        /// </summary>
        [Column("Parent")]
        public int? Parent { get; set; }

        [Column("Color")]
        public string Color { get; set; }

        [Column("CreatedAt")]
        public DateTime? CreatedAt { get; set; }

        //Autosave groupings are just used temporarily. They aren't inserted in the DB.
        [JsonIgnore]
        public bool IsAutosaveGrouping { get; set; }
    }
}
