using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Database.TableModels;
using SolsaVel.Core.Services;
using SQLite;

namespace SolsaVel.Core.Database.Data
{
    /// <summary>
    /// The app's SQLite store. Deleting archives a row (Deleted set); archived rows are left out
    /// of every list until restored or deleted for good.
    /// </summary>
    public class BravodexSQLiteDatabase : IBravodexDatabase
    {
        private const string Live = "\"Deleted\" is not 1";
        private readonly IDbConnectionFactory _connectionFactory;
        private readonly IDateTimeService _dateTimeService;

        private SQLiteAsyncConnection Db => _connectionFactory.GetDbConection();

        public BravodexSQLiteDatabase(IDbConnectionFactory connectionFactory, IDateTimeService dateTimeService)
        {
            _connectionFactory = connectionFactory;
            _dateTimeService = dateTimeService;
        }

        public async Task Initialize()
        {
            await Db.CreateTablesAsync(CreateFlags.None, typeof(Measurement), typeof(Grouping), typeof(DebugMeasurement), typeof(AutoSaveMeasurement));
            await Db.CreateTablesAsync(CreateFlags.None, typeof(SettingOutTableModel), typeof(SettingOutTargetPointTableModel));
        }

        public Task<List<Measurement>> GetAllMeasurementsAsync() =>
            Db.QueryAsync<Measurement>($"select * from \"Measurement\" where {Live}");

        public Task<List<Measurement>> GetAllMeasurementsInGroupingAsync(Grouping grouping) =>
            Db.QueryAsync<Measurement>($"select * from \"Measurement\" where {Live} and \"Grouping\" = ?", grouping?.ID);

        public Task<List<Measurement>> GetLastSavedMeasurementsAsync(int count) =>
            Db.QueryAsync<Measurement>($"select * from \"Measurement\" where {Live} order by \"LastModified\" desc limit ?", count);

        public Task<Measurement> GetMeasurementAsync(int id) => Db.FindAsync<Measurement>(id);

        public Task<int> SaveMeasurementAsync(Measurement data) => Save(data);

        public Task<int> ArchiveMeasurementAsync(Measurement data)
        {
            data.Archive(_dateTimeService.UtcNow);
            return Db.UpdateAsync(data);
        }

        public Task<List<Grouping>> GetAllGroupingsAsync() =>
            Db.QueryAsync<Grouping>($"select * from \"Grouping\" where {Live}");

        public Task<Grouping> GetGroupingAsync(int id) => Db.FindAsync<Grouping>(id);

        public Task<int> SaveGroupingAsync(Grouping data) => Save(data);

        /// <summary>
        /// The folder's measurements are archived with it.
        /// </summary>
        public async Task<int> ArchiveGroupingAsync(Grouping data)
        {
            foreach (var measurement in await GetAllMeasurementsInGroupingAsync(data))
                await ArchiveMeasurementAsync(measurement);
            data.Archive(_dateTimeService.UtcNow);
            return await Db.UpdateAsync(data);
        }

        public async Task<int> GetArchivedDataCountAsync() =>
            await Db.Table<Measurement>().CountAsync(x => x.IsDeleted == true) + await Db.Table<Grouping>().CountAsync(x => x.IsDeleted == true);

        public async Task<(int, int)> RestoreArchivedDataAsync()
        {
            var measurements = await Db.Table<Measurement>().Where(x => x.IsDeleted == true).ToListAsync();
            var groupings = await Db.Table<Grouping>().Where(x => x.IsDeleted == true).ToListAsync();
            measurements.ForEach(x => x.Restore());
            groupings.ForEach(x => x.Restore());
            return (await Db.UpdateAllAsync(measurements), await Db.UpdateAllAsync(groupings));
        }

        public async Task<(int, int)> DeleteArchivedDataAsync() =>
            (await Db.Table<Measurement>().DeleteAsync(x => x.IsDeleted == true), await Db.Table<Grouping>().DeleteAsync(x => x.IsDeleted == true));

        public Task<int> AddDebugMeasurementDataAsync(DebugMeasurement debugData) => Db.InsertAsync(debugData);

        public Task<List<DebugMeasurement>> GetAllDebugMeasurementsAsync() => Db.Table<DebugMeasurement>().ToListAsync();

        public Task<int> SaveAutoSaveMeasurementAsync(AutoSaveMeasurement autosave) => Save(autosave);

        public Task<List<AutoSaveMeasurement>> GetAutoSaveMeasurementsAsync() => Db.Table<AutoSaveMeasurement>().ToListAsync();

        /// <summary>
        /// A row with an ID is updated, one without is inserted and gets its new ID.
        /// </summary>
        private Task<int> Save(BaseItem item) => item.ID != null ? Db.UpdateAsync(item) : Db.InsertAsync(item);
    }
}
