// Jobs from the program's start, typed as the example takes them: save a measurement from the simulated device,
// manage folders and the measurement list, import a transfer file through the ribbon.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using SolsaVel.Core.Exporters;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.Measurement;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class SaveFoldersTransferJobs : PhoneJobs
    {
        public SaveFoldersTransferJobs(ServerFixture server) : base(server) { }

        // A closed shape from the simulated device, saved as Patio in the Default folder.
        async Task MeasureAndSave()
        {
            await Home();
            await Type("do StartCloseShapeMeasurementCommand", "do AddDeviceCommand");
            await Until(() => _phone.Screen is RegisterBravodexDeviceViewModel { Devices.Count: > 0 });
            await Type("do DeviceSelectedCommand 1");
            await Until(() => _phone.Screen is TakeMeasurementViewModel { CanFinishMeasurement: true });
            await Type("do FinishMeasurementCommand");
            await Until(() => _phone.Screen is MeasurementModeViewModel { CanSave: true });
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Save");
            await Until(() => _phone.Screen is SaveMeasurementViewModel { IsBusy: false });
            await Type("do SaveCommand", "set InputValue Patio", "do ContinueCommand");
            await Until(() => _phone.Screen is MeasurementModeViewModel { CurrentSavedMeasurement: not null });
        }

        string[] Listed() => Screen<MeasurementFoldersViewModel>().Items.Select(x => x.Name).Where(x => x != "").ToArray();

        [Fact]
        public async Task SavedMeasurementAndItsCopyAreListedAfterARestart()
        {
            await MeasureAndSave();
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Save", "do SaveAsCommand");
            await Until(() => _phone.Screen is SaveMeasurementViewModel { IsBusy: false });
            await Type("do SaveCommand", "set InputValue Patio");
            Assert.Equal("Save_Measurement_Error", Screen<Core.ViewModels.Project.NameProjectItemViewModel>().ErrorMessage);
            await Type("set InputValue Patio 2", "do ContinueCommand");
            await Until(() => _phone.Screen is MeasurementModeViewModel { CurrentSavedMeasurement.MeasurementDto.Name: "Patio 2" });

            await Start();
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Open");
            await Until(() => Listed().Contains("Default"));
            await Type("do ItemSelectedCommand Default");
            await Until(() => Listed().Length == 2);
            Assert.Equal(new[] { "Patio", "Patio 2" }, Listed().Order());
        }

        [Fact]
        public async Task FoldersAreCreatedRenamedSortedFilteredAndDeletedAndMeasurementsMoved()
        {
            await MeasureAndSave();
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Open");
            await Until(() => Listed().Contains("Default"));
            await Type("do AddFolderCommand", "set InputValue Garden", "do ContinueCommand");
            await Until(() => Listed().Contains("Garden"));
            var folders = Mvx.IoCProvider.Resolve<IFileService>();
            var created = Assert.NotNull((await folders.GetAllGroupings()).Single(g => g.Name == "Garden").CreatedAt);
            await Type("do RenameItemCommand Garden", "set InputValue Yard", "do ContinueCommand");
            await Until(() => Listed().Contains("Yard") && !Listed().Contains("Garden"));
            Assert.Equal(created, (await folders.GetAllGroupings()).Single(g => g.Name == "Yard").CreatedAt);
            await Type("do ItemSelectedCommand Default");
            await Until(() => Listed().Contains("Patio"));
            await Type("do MoveItemCommand Patio", "do SelectGroupingCommand Yard");
            await Until(() => Listed().Length == 0);
            await Type("back", "do SortAndFilterCommand", "do MenuItems.1.SelectedCommand", "do MenuItems.LastModified.SelectedCommand", "back");
            Assert.Equal(SortBy.LastModified, Screen<MeasurementFoldersViewModel>().CurrentSort);
            await Type("set CurrentSearch pat");
            await Until(() => Listed().Except(new[] { "Load_Measurement_Grouping_AutoSave_Name" }).SequenceEqual(new[] { "Yard" }));
            await Type("set CurrentSearch ", "do DeleteItemCommand Yard", "press Common_Delete");
            await Until(() => Listed().Length > 0 && !Listed().Contains("Yard"));
            Assert.Equal(2, Screen<MeasurementFoldersViewModel>().RestoreCount);
        }

        [Fact]
        public async Task ADuplicateFolderNameIsRefused()
        {
            await Home();
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Open");
            await Type("do AddFolderCommand", "set InputValue Garden", "do ContinueCommand");
            await Until(() => Listed().Contains("Garden"));
            await Type("do AddFolderCommand", "set InputValue Garden", "do ContinueCommand");
            await Until(() => Said("dialog: Add_Grouping_Dialog_Duplicate_Title"));
            await Type("press Ok");
            Assert.Single(Listed(), "Garden");
        }

        // Blocked: Import reads the keys Export wrote through BravaFen's hidden string table, which the stand-in gives one token per id.
        [Fact(Skip = "BravodexResult.Import cannot read what Export wrote without BravaFen's hidden string table (README, Known limits)")]
        public async Task AnExportedMFileIsImportedAndSavedIntoTheList()
        {
            await MeasureAndSave();
            var measured = Screen<MeasurementModeViewModel>().CurrentSkiaResult;
            var files = Mvx.IoCProvider.Resolve<IFileSystem>();
            Directory.CreateDirectory(files.ExportPath);
            var file = await new MFileExporter(files).ExportAsync(new ExportSettings { Measurement = measured, MeasurementName = "Lawn", Format = ExportFormat.MFile });
            await Type($"pick {file.Path}", "do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Import");
            await Until(() => _phone.Screen is MeasurementModeViewModel { CurrentSkiaResult: { } shown } && shown != measured);
            Assert.Equal(measured.Result.Points.Count, Screen<MeasurementModeViewModel>().CurrentSkiaResult.Result.Points.Count);
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Save", "do SaveCommand", "set InputValue Lawn", "do ContinueCommand");
            await Until(() => _phone.Screen is MeasurementModeViewModel { CurrentSavedMeasurement.MeasurementDto.Name: "Lawn" });
        }

        [Fact]
        public async Task AFileThatIsNoMeasurementIsRefused()
        {
            await Home();
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "points.mfile");
            File.WriteAllText(file, "name,x,y\nA,1,2\n");
            await Type($"pick {file}", "do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Import");
            var home = Screen<MeasurementModeViewModel>();
            Assert.Null(home.CurrentSkiaResult);
            Assert.False(home.IsBusy || Mvx.IoCProvider.Resolve<ITransferService>().PendingImport);
            Assert.False(home.ImportInProgress);
        }
    }
}
