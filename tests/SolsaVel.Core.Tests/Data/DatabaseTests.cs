// Storage: measurements and folders kept in SQLite through BravodexSQLiteDatabase.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Database.Data;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Services;
using Xunit;

namespace SolsaVel.Core.Tests.Data;

public class TempFileSystem : FileSystem
{
    public override string StoragePath { get; } = Directory.CreateTempSubdirectory("solsavel-data").FullName;
}

public class DatabaseTests
{
    private static async Task<BravodexSQLiteDatabase> OpenDatabase()
    {
        var database = new BravodexSQLiteDatabase(new DbConnectionFactory(new TempFileSystem()), new DateTimeService());
        await database.Initialize();
        return database;
    }

    [Fact]
    public async Task SavedMeasurementIsLoadedBackAndASecondSaveUpdatesIt()
    {
        var database = await OpenDatabase();
        var created = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        var measurement = new Measurement { Name = "Kitchen", Mode = "Draw2D", Result = "4.00 m", CreatedAt = created, SubLayersJson = "[{\"Name\":\"Wall\"}]" };

        Assert.Equal(1, await database.SaveMeasurementAsync(measurement));
        measurement.Name = "Kitchen floor";
        Assert.Equal(1, await database.SaveMeasurementAsync(measurement));

        var loaded = Assert.Single(await database.GetAllMeasurementsAsync());
        Assert.Equal(measurement.ID, loaded.ID);
        Assert.Equal("Kitchen floor", loaded.Name);
        Assert.Equal(created, loaded.CreatedAt);
        Assert.True(loaded.HasLayers && loaded.CanExport());
    }

    [Fact]
    public async Task DeletingAFolderArchivesItsMeasurementsUntilRestored()
    {
        var database = await OpenDatabase();
        var folder = new Grouping { Name = "Site A" };
        await database.SaveGroupingAsync(folder);
        await database.SaveMeasurementAsync(new Measurement { Name = "Fence", Mode = "Trace", Grouping = folder.ID });

        await database.ArchiveGroupingAsync(folder);
        Assert.Empty(await database.GetAllMeasurementsAsync());
        Assert.Empty(await database.GetAllGroupingsAsync());
        Assert.Equal(2, await database.GetArchivedDataCountAsync());

        Assert.Equal((1, 1), await database.RestoreArchivedDataAsync());
        Assert.Equal("Fence", Assert.Single(await database.GetAllMeasurementsInGroupingAsync(folder)).Name);
    }
}
