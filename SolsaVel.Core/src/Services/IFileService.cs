using SolsaVel.Core.Database.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Storage contract for measurements, groupings, debug data and autosaves. Nearly every member
    /// returns a Task and must be awaited.
    /// </summary>
    public interface IFileService
    {
        Task Initialize();

        Task MoveOrphanedMeasurementsToDefault();

        Task<List<MeasurementEntry>> GetAllFiles();

        Task<List<MeasurementEntry>> GetAllFilesInGrouping(Grouping grouping);

        /// <summary>
        /// count sets how many recent measurements to return.
        /// </summary>
        Task<List<Measurement>> GetLastSavedFiles(int count);

        /// <summary>
        /// The caller picks the Grouping, and the created MeasurementEntry is returned for
        /// immediate use.
        /// </summary>
        Task<MeasurementEntry> Save(string name, MeasurementSaveParameter result, Grouping grouping);

        /// <summary>
        /// The mode, creation time and result strings come in as separate values, not as a
        /// MeasurementSaveParameter. This lets a transferred measurement be stored without a live
        /// result object.
        /// </summary>
        Task<MeasurementEntry> SaveTransfer(string name, MeasurementMode mode, DateTime createdAt, List<string> exportedResults, string resultString, Grouping grouping);

        /// <summary>
        /// Rename the on-disk measurement and the database entry with the supplied filename.
        /// </summary>
        /// <param name="existing"></param>
        /// <param name="filename"></param>
        /// <returns>True if the operation succeeded</returns>
        Task<bool> RenameMeasurement(MeasurementLoadItem existing, string filename);

        /// <summary>
        /// Move the on-disk measurement and the database entry to a new Grouping.
        /// </summary>
        /// <param name="existing"></param>
        /// <param name="grouping"></param>
        /// <returns>True if the operation succeeded</returns>
        Task<bool> MoveMeasurement(MeasurementLoadItem existing, Grouping grouping);

        /// <summary>
        /// isExporting defaults to false, so ordinary loads can leave it out.
        /// </summary>
        Task<LoadResult> Load(MeasurementEntry measurement, bool isExporting = false);

        Task<MeasurementSaveInformation> ReadMFile(string name);

        Task<List<Grouping>> GetAllGroupings();

        /// <summary>
        /// Save the grouping to persistent storage. This saves title etc, but not the children.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<int> SaveGrouping(Grouping data);

        /// <summary>
        /// Delete a grouping from persistent storage along with any measurements it contains
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<int> DeleteGrouping(Grouping data);

        /// <summary>
        /// Rename the grouping and persist the change to storage.
        /// </summary>
        /// <param name="existing"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        Task<bool> RenameGrouping(GroupingLoadItem existing, string filename);

        /// <summary>
        /// Delete the supplied measurement from persistent storage
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns></returns>
        Task<int> DeleteMeasurement(Measurement measurement);

        Task<int> GetRestoreFilesCount();

        Task<(int measurements, int groupings)> RestoreFiles();

        Task<(int measurements, int groupings)> DeleteArchivedFiles();

        /// <summary>
        /// Save the result as a temporary file that can be BLE transfered across
        /// </summary>
        /// <param name="result"></param>
        /// <returns>The path to the SMF file</returns>
        public string SaveMeasurementToTempFile(MeasurementResult result);

        /// <summary>
        /// Load a Measurement from a temporary SMF file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public BravaFen.BravodexResult LoadMeasurementFromTempFile(string path, MeasurementMode mode);

        Task<int> SaveDebugMeasurementData(DebugMeasurement data);

        Task<List<DebugMeasurement>> GetAllDebugMeasurementData();

        Task<List<AutoSaveMeasurement>> GetAllAutosaveMeasurements();

        Task AutosaveMeasurement(MeasurementResult resultFile, ViewInformation viewInfomation);

        /// <summary>
        /// The result is nullable, so callers must handle null.
        /// </summary>
        Task<LoadResult?> RestoreLastAutosaveMeasurement();

        /// <summary>
        /// The result may be null even when an autosave entry is supplied.
        /// </summary>
        Task<LoadResult?> RestoreAutosaveMeasurement(AutoSaveMeasurement autosave);
    }
}
