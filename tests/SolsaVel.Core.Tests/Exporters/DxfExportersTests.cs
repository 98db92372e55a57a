// Legacy DXF exports of a measurement: the file they write and the measurement they hand back.
using System;
using System.IO;
using System.Threading.Tasks;
using BravaFen;
using MvvmCross;
using SolsaVel.Core.Exporters;
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Exporters.DXF;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using Xunit;
using ZalleVik;

namespace SolsaVel.Core.Tests.Exporters;

public class DxfExportersTests
{
    // The export folder and the clock.
    class Files(string export) : IFileSystem, IDateTimeService
    {
        public string StoragePath => export;
        public string DatabasePath => export;
        public string ExportPath => export;
        public string DebugDataPath => export;
        public string CachePath => export;
        public string ZIPCachePath => export;
        public DateTime UtcNow => DateTime.UtcNow;
    }

    public DxfExportersTests()
    {
        Units.Setup();
        Mvx.IoCProvider.RegisterSingleton<IPreferencesService>(new DefaultPreferences());
    }

    // A measured point to point: two points 1 m apart.
    static MeasurementResult PointToPoint(string name)
    {
        var r = new BravodexResult { Points = { new BravodexPoint(new double[] { 0, 0, 0 }, id: 1), new BravodexPoint(new double[] { 1, 0, 0 }, id: 2) } };
        r.StartPoint = r.Points[0];
        r.FinishPoint = r.Points[1];
        return new MeasurementResult { Result = r, Name = name, Mode = MeasurementMode.Object };
    }

    static ExportSettings Settings(MeasurementResult measurement, ExportFormat format) => new() { Measurement = measurement, MeasurementName = "Run", Format = format };

    [Fact]
    public async Task PointToPointWritesItsLineOnTheMeasurementsLayer()
    {
        var files = new Files(Directory.CreateTempSubdirectory().FullName);
        var file = await new DxfP2PExporter(files, files, false).ExportAsync(Settings(PointToPoint("Run"), ExportFormat.DXF_OLD | ExportFormat.P2P | ExportFormat._2D));
        var dxf = File.ReadAllText(file.Path);
        Assert.Contains("LINE", dxf);
        Assert.Contains("\nRun\n", dxf.Replace("\r", ""));
        // A name with characters layer names may not hold is written without them.
        file = await new DxfP2PExporter(files, files, false).ExportAsync(Settings(PointToPoint("Run=1: A"), ExportFormat.DXF_OLD | ExportFormat.P2P | ExportFormat._2D));
        Assert.Contains("\nRun1 A\n", File.ReadAllText(file.Path).Replace("\r", ""));
    }

    // An export that fails (here: its folder is gone) still gives the measurement back in the projection it had.
    [Fact]
    public async Task AFailedExportLeavesTheMeasurementInItsProjection()
    {
        var files = new Files(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        var measurement = PointToPoint("Run");
        measurement.Result.ProjectionMode = ProjectionModeEnum.Free3D;
        await Assert.ThrowsAsync<ArgumentException>(() => new DxfP2PExporter(files, files, false).ExportAsync(Settings(measurement, ExportFormat.DXF_OLD | ExportFormat.P2P | ExportFormat._2D)));
        Assert.Equal(ProjectionModeEnum.Free3D, measurement.Result.ProjectionMode);
        await Assert.ThrowsAsync<ArgumentException>(() => new Dxf2dExporter(files, files).ExportAsync(Settings(measurement, ExportFormat.DXF_OLD | ExportFormat._2D)));
        Assert.Equal(ProjectionModeEnum.Free3D, measurement.Result.ProjectionMode);
        await Assert.ThrowsAsync<ArgumentException>(() => new Cad2dExporter(files, files) { ExportDXF = true }.ExportAsync(Settings(measurement, ExportFormat.DXF_NEW | ExportFormat._2D)));
        Assert.Equal(ProjectionModeEnum.Free3D, measurement.Result.ProjectionMode);
    }
}
