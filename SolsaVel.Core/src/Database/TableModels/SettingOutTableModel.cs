/*
 * Maps one setting-out job to a SQLite row through sqlite-net column attributes; its ID is
 * inherited, and the job's target point rows link to it through ParentID.
 */
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Models;
using SolsaVel.Core.Settings;
using SQLite;
using System;

namespace SolsaVel.Core.Database.TableModels
{
    /// <summary>
    /// One row per setting-out job. Its target points are stored in SettingOutTargetPointTableModel
    /// with ParentID equal to this ID.
    /// </summary>
    [Table("SettingOutTableModel")]
    public class SettingOutTableModel : BaseItem
    {
        [Column("Name")]
        public string Name { get; set; }
        [Column("Type")]
        public string Type { get; set; }
        [Column("Created")]
        public DateTime Created { get; set; }
        [Column("Updated")]
        public DateTime Updated { get; set; }
        [Column("LastUsed")]
        public DateTime LastUsed { get; set; }
        /// <summary>
        /// sqlite-net stores enum properties like this one and the three below as integers unless
        /// marked otherwise, so reordering enum members would change how existing rows read back.
        /// </summary>
        [Column("UnitSelection")]
        public MeasuringUnitsSettings.SettingOutUnits UnitSelection { get; set; }
        [Column("Separator")]
        public MeasuringUnitsSettings.SettingOutSeparator Separator { get; set; }
        [Column("Origin")]
        public SettingOutModel.CreationPath Origin { get; set; }
        [Column("PointRelativism")]
        public MeasuringUnitsSettings.SettingOutRelativism PointRelativism { get; set; }
    }
}
