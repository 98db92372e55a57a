/*
 * One stored setting-out target point: an X/Y position with its unit and radius preset, linked to
 * its job row through ParentID. No primary key is declared, so rows are found and deleted by
 * ParentID.
 */
using SolsaVel.Core.Models;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SQLite;

namespace SolsaVel.Core.Database.TableModels
{
    [Table("SettingOutTargetPointTableModel")]
    public class SettingOutTargetPointTableModel
    {
        [Column("ParentID")]
        public int ParentID { get; set; }
        [Column("X")]
        public float X { get; set; }
        [Column("Y")]
        public float Y { get; set; }
        [Column("Unit")]
        public MeasuringUnitsSettings.SettingOutUnits Unit { get; set; }
        [Column("RadiusSizePreset")]
        public RadiusSize RadiusSizePreset { get; set; }
    }
}
