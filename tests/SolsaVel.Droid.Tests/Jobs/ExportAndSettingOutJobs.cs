// Jobs from the program's start, typed as the example takes them: exports of a measurement (CSV, CAD, image, PDF) and
// setting out from an imported point list or drawing. (The export subscription gate has no caller in the code, so no test.)
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross;
using SkiaSharp;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.ViewModels.Export;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Measurement.SettingOut;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class ExportAndSettingOutJobs : PhoneJobs
    {
        public ExportAndSettingOutJobs(ServerFixture server) : base(server) { }

        // Home with a measurement of the simulated device (its recording: a 1 m square), then the export screen's format.
        async Task ExportMeasured(params string[] lines)
        {
            await Measure("ClosedShape");
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Export");
            await Type(lines);
        }

        // The room recording as a closed shape, completed and squared up: the area column is the area the rows enclose.
        [Fact]
        public async Task CsvExportWritesThePoints()
        {
            Environment.SetEnvironmentVariable("SOLSAVEL_DEVICE_RECORDING", Path.Combine(AppContext.BaseDirectory, "recordings", "sample-room.txt"));
            await Measure("ClosedShape", 11);
            await Type("do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_CompleteTool", "do Ribbon.SelectRibbonItemCommand Edit_SquareUp",
                "do Ribbon.RibbonItems.Edit_SquareUp.SelectSubItemCommand Edit_SquareUp_High", "do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Export",
                "do ExportCSVCommand", "do MainButtonCommand");
            var rows = File.ReadAllLines(await Shared(".csv")).Select(l => l.Split(',').Select(v => v.Trim('"')).ToArray()).ToList();
            Assert.Equal(new[] { "Layer", "Path", "Point", "X:m", "Y:m", "Z:m" }, rows[0].Take(6));
            var corners = rows.Skip(1).Select(r => (X: double.Parse(r[3], CultureInfo.InvariantCulture), Y: double.Parse(r[4], CultureInfo.InvariantCulture))).ToList();
            var enclosed = Math.Abs(corners.Select((c, i) => c.X * corners[(i + 1) % corners.Count].Y - corners[(i + 1) % corners.Count].X * c.Y).Sum()) / 2;
            Assert.All(rows.Skip(1), r => Assert.Equal(enclosed, double.Parse(r[10], CultureInfo.InvariantCulture), 0.01));
        }

        [Fact]
        public async Task CadExportWritesTheLayerAndItsLinesIn3D()
        {
            await ExportMeasured("do ExportCADCommand", "do Settings.1.SelectedCommand", "do Items.DXF.SelectedCommand",
                "do Settings.2.SelectedCommand", "do Items.3D.SelectedCommand", "do MainButtonCommand");
            var dxf = File.ReadAllLines(await Shared(".dxf")).Select(l => l.Trim()).ToList();
            Assert.Contains("AcDbLayerTableRecord", dxf);
            var lines = dxf.Select((v, i) => (v, i)).Where(x => x.v == "LINE").ToList();
            Assert.True(lines.Count >= 4);
            Assert.All(lines, x => Assert.Equal(("8", "Measurement_Layer_Base_Layer_Name_Default"), (dxf[x.i + 3], dxf[x.i + 4])));
        }

        [Fact]
        public async Task ImageExportDrawsThePngAtTheAskedSize()
        {
            await ExportMeasured("do ExportIMGCommand", "do Settings.5.SelectedCommand", "do Items.800*600.SelectedCommand", "do MainButtonCommand");
            using var png = SKBitmap.Decode(await Shared(".png"));
            Assert.Equal((800, 600), (png.Width, png.Height));
            Assert.True(png.Pixels.Count(p => p.Green > 100 && p.Red < 100) > 1000, "the drawing's lines are in the image");
        }

        [Fact]
        public async Task PdfExportRendersThePreviewedPages()
        {
            await ExportMeasured("do ExportPDFCommand", "do MainButtonCommand");
            var pages = Assert.IsType<PreviewPdfViewModel>(_phone.Screen).PreviewPages.Count;
            await Type("do ExportCommand");
            var pdf = File.ReadAllText(await Shared(".pdf"));
            Assert.StartsWith("%PDF", pdf);
            Assert.Equal(2, pages);
            Assert.Equal(pages, Regex.Matches(pdf, "/Type /Page(?!s)").Count);
        }

        // Setting out's import screens up to the picker, which returns the given file.
        async Task PickForSettingOut(string name, string content, string import)
        {
            var file = Path.Combine(_data, name);
            File.WriteAllText(file, content);
            await Home();
            await Type("do StartTargetMeasurementCommand", "do ItemSelectedCommand 1", "pick " + file, $"do Import{import}Command");
        }

        [Fact]
        public async Task SettingOutImportsTheCsvAndHandsItsTargetsToTheMeasurement()
        {
            await PickForSettingOut("points.csv", "0.5,0.5\n1.5,0.5\n1.5,2\n", "CSV");
            Assert.IsType<ProcessCsvViewModel>(_phone.Screen);
            await Type("do ContinueCommand", "do PreviewCommand", "do StartMeasuringCommand");
            await Until(() => _phone.Screen is SettingOutIntroViewModel { CompassSpinUpInProgress: false });
            await Type("do ContinueCommand");

            var targets = Mvx.IoCProvider.Resolve<ITargetInformationService>().GetTargetsStatus().Select(t => t.TargetInformation).ToList();
            Assert.Equal(new[] { (0.5f, 0.5f), (1.5f, 0.5f), (1.5f, 2f) }, targets.Select(t => (t.X, t.Y)));
            Assert.All(targets, t => Assert.Equal(0.05f, t.Radius, 4));
            var saved = Assert.Single(await Mvx.IoCProvider.Resolve<ISettingOutService>().GetSettingOutModelsAsync());
            Assert.Equal(("points.csv", 3), (saved.Name, saved.PointData.Count));
        }

        // Back from the intro and started again: each job the two starts save keeps the three points.
        [Fact]
        public async Task SettingOutStartedAgainKeepsEachSavedJobsPoints()
        {
            await PickForSettingOut("points.csv", "0.5,0.5\n1.5,0.5\n1.5,2\n", "CSV");
            await Type("do ContinueCommand", "do PreviewCommand", "do StartMeasuringCommand");
            await Until(() => _phone.Screen is SettingOutIntroViewModel);
            await Type("back", "do StartMeasuringCommand");
            await Until(() => _phone.Screen is SettingOutIntroViewModel);
            var saved = await Mvx.IoCProvider.Resolve<ISettingOutService>().GetSettingOutModelsAsync();
            Assert.NotEmpty(saved);
            Assert.All(saved, job => Assert.Equal(3, job.PointData.Count));
        }

        [Fact]
        public async Task SettingOutTakesTheDrawingsLineEndsAndPoints()
        {
            await PickForSettingOut("plan.dxf", "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0\n20\n0\n11\n3\n21\n4\n0\nPOINT\n8\n0\n10\n1\n20\n2\n0\nENDSEC\n0\nEOF\n", "Cad");
            await Type("do ContinueCommand");
            var screen = Assert.IsType<SettingOutCreateFileViewModel>(_phone.Screen);
            Assert.Equal(new[] { (0f, 0f), (3f, 4f), (1f, 2f) }, screen.Targets.Select(t => (t.X, t.Y)));
        }

        // A point typed on the add screen after picking feet keeps what the screen showed: 10 ft is 3.048 m.
        [Fact]
        public async Task SettingOutAddsAPointTypedInFeetAsShown()
        {
            await PickForSettingOut("points.csv", "0.5,0.5\n", "CSV");
            await Type("do ContinueCommand", "do AddCommand", "do LegacyUnitSelectionCommand", "press Feet", "set XString 10", "set YString 20", "do AddCommand");
            var added = Screen<SettingOutCreateFileViewModel>().Targets.Last();
            Assert.Equal((3.048f, 6.096f), (MathF.Round(added.X, 3), MathF.Round(added.Y, 3)));
        }

        // With decimal commas, a list split by pipes is read on the last delimiter tried, after the comma split it in three.
        [Fact]
        public async Task SettingOutImportsAPipeDelimitedCsvWithDecimalCommas()
        {
            await PickForSettingOut("points.csv", "0,5|0,5\n1,5|2\n", "CSV");
            await Type("do LegacySeparatorSelectionCommand", "press Comma", "do ContinueCommand");
            var screen = Assert.IsType<SettingOutCreateFileViewModel>(_phone.Screen);
            Assert.Equal(new[] { (0.5f, 0.5f), (1.5f, 2f) }, screen.Targets.Select(t => (t.X, t.Y)));
        }

        [Fact]
        public async Task SettingOutRefusesACsvWithThreeColumns()
        {
            await PickForSettingOut("points.csv", "1,2,3\n4,5,6\n", "CSV");
            await Type("do ContinueCommand");
            Assert.True(Assert.IsType<SettingOutErrorViewModel>(_phone.Screen).IsContentsError);
        }
    }
}
