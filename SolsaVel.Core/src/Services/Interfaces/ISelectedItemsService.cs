using SolsaVel.Core.Services.Models.FileService;

namespace SolsaVel.Core.Services.Interfaces
{
    /// <summary>
    /// Both lists are get-only but mutable, so callers can change their contents directly.
    /// </summary>
    public interface ISelectedItemsService
    {
        /// <summary>
        /// List of most measurements or groupings the user has chosen to work with
        /// </summary>
        public List<BaseLoadItem> SelectedItems { get; }

        /// <summary>
        /// List of only measurements that the user has selected from the current list
        /// </summary>
        public List<MeasurementLoadResult> SelectedMeasurements { get; }
    }
}
