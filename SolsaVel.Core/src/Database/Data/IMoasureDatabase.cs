/*
 * Contract for the IBravodexDatabase store. It reads, saves and archives Measurement and Grouping
 * records, counts, restores or deletes archived data, and stores debug and autosave measurements.
 */
using SolsaVel.Core.Database.Models;

namespace SolsaVel.Core.Database.Data
{
    public interface IBravodexDatabase
    {
        Task Initialize();
        Task<List<Measurement>> GetAllMeasurementsAsync();
        Task<List<Measurement>> GetAllMeasurementsInGroupingAsync(Grouping grouping);
        Task<List<Measurement>> GetLastSavedMeasurementsAsync(int count);
        Task<Measurement> GetMeasurementAsync(int id);
        Task<int> SaveMeasurementAsync(Measurement data);
        Task<int> ArchiveMeasurementAsync(Measurement data);

        Task<List<Grouping>> GetAllGroupingsAsync();
        Task<Grouping> GetGroupingAsync(int id);
        Task<int> SaveGroupingAsync(Grouping data);
        Task<int> ArchiveGroupingAsync(Grouping data);

        Task<int> GetArchivedDataCountAsync();
        /// <summary>
        /// Restore and delete both return an unnamed pair of ints, so callers depend on the order
        /// of the pair's items.
        /// </summary>
        Task<(int, int)> RestoreArchivedDataAsync();
        Task<(int, int)> DeleteArchivedDataAsync();

        Task<int> AddDebugMeasurementDataAsync(DebugMeasurement debugData);
        Task<List<DebugMeasurement>> GetAllDebugMeasurementsAsync();

        Task<int> SaveAutoSaveMeasurementAsync(AutoSaveMeasurement autosave);
        Task<List<AutoSaveMeasurement>> GetAutoSaveMeasurementsAsync();
    }
}
