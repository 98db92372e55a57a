// Transfer import: an .mfile written by the app's own exporter comes back as a measurement.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using BravaFen;
using MvvmCross;
using SolsaVel.Core.Exporters;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Tests.Screens;
using Xunit;

namespace SolsaVel.Core.Tests.Data;

[Collection(nameof(ScreenHost))]
public class TransferTests
{
    private readonly IMeasurementResultHandler _handler;
    private readonly TempFileSystem _fileSystem = new();
    private readonly TransferService _transfer;

    public TransferTests()
    {
        _ = ScreenHost.Presenter;
        _handler = Mvx.IoCProvider.Resolve<IMeasurementResultHandler>();
        _transfer = new TransferService(null, _fileSystem, _handler, null);
    }

    // Device at rest with gravity on z, pushed 1 m along each side of a square.
    private static BravodexResult MeasureSquare()
    {
        var engine = new BravodexEngine(new BravodexEngineOptions(DeviceModel.CreateBravodexONE()) { MeasurementType = BravodexModes.Points3D });
        double t = 0;
        int k = 0;
        void Sample(double ax, double ay)
        {
            engine.AddSensorSample(SensorType.GYRO, new double[] { 0, 0, 0 }, t);
            engine.AddSensorSample(SensorType.ACCEL, new double[] { ax + 1e-4 * Math.Sin(k), ay + 1e-4 * Math.Cos(k++), 9.81 }, t);
            t += 0.01;
        }
        void Still() { for (int i = 0; i < 300; i++) Sample(0, 0); }
        void Move(double dx, double dy) { for (int i = 0; i < 200; i++) { var a = Math.PI / 2 * Math.Sin(Math.PI * i * 0.01); Sample(a * dx, a * dy); } }
        Still(); Move(1, 0); Still(); Move(0, 1); Still(); Move(-1, 0); Still(); Move(0, -1); Still();
        return engine.GetResult();
    }

    [Fact]
    public async Task ExportedMFileIsImportedAsTheSameMeasurement()
    {
        var measurement = _handler.GetResult(MeasurementMode.Draw2D, MeasureSquare());
        Directory.CreateDirectory(_fileSystem.ExportPath);
        var exported = await new MFileExporter(_fileSystem).ExportAsync(new ExportSettings { Measurement = measurement, MeasurementName = "Patio", Format = ExportFormat.MFile });
        TransferImportEventArgs imported = null;
        _transfer.ImportEvent += (_, args) => { imported = args; _transfer.ProcessImportCompleted(); };

        await _transfer.ImportFile(File.ReadAllBytes(exported.Path), false);

        Assert.Equal(MeasurementMode.Draw2D, imported.Measurement.Mode);
        Assert.Equal("Patio", imported.Measurement.Result.Name);
        Assert.Equal(measurement.Result.Points.Count, imported.Measurement.Result.Result.Points.Count);
        Assert.False(imported.SaveThenClear);
    }

    [Fact]
    public async Task AFileThatIsNoMeasurementIsRefused()
    {
        var raised = false;
        _transfer.ImportEvent += (_, _) => raised = true;

        await Assert.ThrowsAsync<InvalidDataException>(() => _transfer.ImportFile(Encoding.UTF8.GetBytes("name,x,y\nA,1,2\n"), false));
        Assert.False(raised || _transfer.PendingImport);
    }
}
