using System;
using SolsaVel.Core.ViewModels.Measurement;
using SQLite;

namespace SolsaVel.Core.Database.Models
{
    /// <summary>
    /// One saved measurement; its content is in "{ID}.mmf" under the storage folder.
    /// </summary>
    [Table("Measurement")]
    public class Measurement : DeletableItem
    {
        [Column("Name")]
        public string Name { get; set; }

        [Column("Result")]
        public string Result { get; set; }

        [Column("Mode")]
        public string Mode { get; set; }

        [Column("Grouping")]
        public int? Grouping { get; set; }

        [Column("CreatedAt")]
        public DateTime? CreatedAt { get; set; }

        [Column("LastModified")]
        public DateTime? LastModified { get; set; }

        [Column("LastOpened")]
        public DateTime? LastOpened { get; set; }

        [Column("HasBackground")]
        public bool HasBackground { get; set; }

        [Column("HasPointPath")]
        public bool HasPointPath { get; set; }

        [Column("HasWallPath")]
        public bool HasWallPath { get; set; }

        [Column("BaseLayer")]
        public string BaseLayerJson { get; set; }

        [Column("SubLayers")]
        public string SubLayersJson { get; set; }

        [Ignore]
        public bool HasLayers => !string.IsNullOrEmpty(SubLayersJson) && SubLayersJson != "[]" && SubLayersJson != "null";

        [Ignore]
        public bool IsFloorplan => Mode == nameof(GarneRio.Models.MeasurementMode.Floorplan);

        /// <summary>
        /// Only drawn measurements have paths to export.
        /// </summary>
        public bool CanExport() => Enum.TryParse(Mode, out GarneRio.Models.MeasurementMode mode) && Helpers.BravodexModesHelper.IsDrawMode(mode);

        // Layout mode turns the paused points of the drawn paths into targets.
        public bool CanStartLayoutMode() => CanExport();

        public DateTime? GetCreatedAt() => CreatedAt;

        public DateTime? GetLastModified() => LastModified ?? CreatedAt;

        /// <summary>
        /// The date a list sorted by sort shows; by default the last opening.
        /// </summary>
        public DateTime? GetDate(SortBy sort = SortBy.LastOpened) => sort switch
        {
            SortBy.Creation => GetCreatedAt(),
            SortBy.LastModified => GetLastModified(),
            _ => LastOpened ?? GetLastModified()
        };
    }
}
