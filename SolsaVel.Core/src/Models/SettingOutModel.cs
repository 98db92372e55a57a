/*
 * Plain data holders for a setting-out record and its target points; they carry no logic, so their
 * values come only from callers, property initializers and type defaults.
 */
using SolsaVel.Core.Settings;
using SolsaVel.Core.Services.Models.Target;
using System;
using System.Collections.Generic;

namespace SolsaVel.Core.Models
{
    public class SettingOutModel
    {
        public int? ID { get; set; }
        public string? Name { get; set; }
        public string? Type { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public DateTime LastUsed { get; set; }
        public MeasuringUnitsSettings.SettingOutUnits UnitSelection { get; set; }
        public MeasuringUnitsSettings.SettingOutSeparator Separator { get; set; }

        /// <summary>
        /// Defaults to Import unless a caller assigns another creation path.
        /// </summary>
        public CreationPath Origin { get; set; } = CreationPath.Import;

        /// <summary>
        /// Null and an empty list are distinct states here, since nothing in this model creates the
        /// list.
        /// </summary>
        public List<SettingOutTargetPointModel>? PointData { get; set; }

        public MeasuringUnitsSettings.SettingOutRelativism PointRelativism { get; set; }

        public enum CreationPath
        {
            Import,
            Create,
            Edit,
        }
    }

    public class SettingOutTargetPointModel
    {
        public int ParentID { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public MeasuringUnitsSettings.SettingOutUnits Unit { get; set; }

        public RadiusSize RadiusSizePreset { get; set; }
    }
}
