// Jobs from the program's start, typed as the example takes them: floor plan, layers and surfaces, background image.
// Replay has no test: the floor ribbon offers Replay only while FeatureToggle.CanReplayMeasurement, which is off.
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SkiaSharp;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.Measurement;
using Xunit;
using SytaRia.Model.Outputs.Walls;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class FloorPlanLayersReplayJobs : PhoneJobs
    {
        public FloorPlanLayersReplayJobs(ServerFixture server) : base(server) { }

        // Readings the device has taken so far on the measuring screen.
        Task Taken(int readings) => Until(() => (_phone.Screen as TakeMeasurementViewModel)?.CurrentLayer?.Result?.Points?.Count(p => p.IsDefaultPoint()) >= readings);

        // Signs up, finishes onboarding, starts the measurement type with the simulated device added; the device streams the recording.
        async Task StartMeasuring(string type, string recording = null)
        {
            Environment.SetEnvironmentVariable("SOLSAVEL_DEVICE_RECORDING", recording == null ? null : Path.Combine(AppContext.BaseDirectory, "recordings", recording));
            await Home();
            await Type($"do {type}", "do AddDeviceCommand");
            await Until(() => _phone.Screen is RegisterBravodexDeviceViewModel { Devices.Count: > 0 });
            await Type("do DeviceSelectedCommand 1");
        }

        // A room walked along its walls, a door and a window marked while measuring; the door's style is then picked.
        [Fact]
        public async Task FloorPlanBuildsTheRoomWithItsDoorAndWindow()
        {
            await StartMeasuring("StartFloorPlanMeasurementCommand", "sample-room.txt");
            await Taken(2);
            await Type("do Ribbon.SelectRibbonItemCommand Floor_ModeDoor");
            await Taken(3);
            await Type("do Ribbon.SelectRibbonItemCommand Floor_ModeWall");
            await Taken(8);
            await Type("do Ribbon.SelectRibbonItemCommand Floor_ModeWindow");
            await Taken(9);
            await Type("do Ribbon.SelectRibbonItemCommand Floor_ModeWall");
            await Taken(12);
            await Type("wait 1", "do FinishMeasurementCommand");
            var home = Assert.IsType<MeasurementModeViewModel>(_phone.Screen);
            // The door is tapped where it is drawn, once SytaRia's floor plan is there.
            for (int i = 0; i < 100 && home.CurrentSelection is not Door; i++) await Type($"draw {Path.Combine(Path.GetTempPath(), "floorplan.png")}", "do CanvasSingleTapCommand 560,1131");
            await Type("do Ribbon.SelectRibbonItemCommand Floor_ChangeStyle",
                "do OnCategoryCommand SytaRia.Model.Outputs.Walls.Door", "do OnSelectedCommand Door_Single");

            var door = Assert.IsType<Door>(home.CurrentSelection);
            Assert.Equal(FloorPlanFeatureType.Door_Single, home.SelectedFeatureType);
            Assert.Equal(0.8, Vector2.Distance(door.OpeningStartPoint, door.OpeningEndPoint), 1);
            var room = Assert.Single(door.Rooms);
            Assert.Equal(4, room.Walls.Count);
            Assert.Single(room.Walls.OfType<Window>());
            Assert.Equal(3.0, room.AreaMeterSquared, 0);

            // Its exports draw that plan: the DXF's walls and openings, the image.
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Export", "do ExportCADCommand",
                "do Settings.1.SelectedCommand", "do Items.DXF.SelectedCommand", "do MainButtonCommand");
            var layers = File.ReadAllLines(await Shared(".dxf")).Select(l => l.Trim()).SkipWhile(l => l != "ENTITIES").Skip(1).Chunk(2).Where(p => p[0] == "8").Select(p => p[1]).ToList();
            Assert.Equal(new[] { "Doors", "Walls", "Windows" }, layers.Distinct().Order());
            Assert.Equal(2, layers.Count(l => l == "Walls")); // the two walls without an opening
            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Export", "do ExportIMGCommand", "do MainButtonCommand");
            using (var png = SKBitmap.Decode(await Shared(".png"))) Assert.True(png.Pixels.Count(p => p.Red < 100) > 1000, "the plan's walls are in the image");
        }

        // While a floor plan is measured, Edit opens the floor ribbon.
        [Fact]
        public async Task EditWhileMeasuringAFloorPlanOpensTheFloorRibbon()
        {
            await StartMeasuring("StartFloorPlanMeasurementCommand", "sample-room.txt");
            await Taken(2);
            await Type("do Ribbon.ShowRibbonCommand Edit");
            Assert.True(Screen<TakeMeasurementViewModel>().Ribbon.IsFloorRibbonOpen);
        }

        // A closed shape from the simulated device, its shape completed: the measuring screen.
        async Task<MeasurementModeViewModel> ClosedShape()
        {
            await StartMeasuring("StartCloseShapeMeasurementCommand");
            await Taken(5);
            await Type("wait 1", "do FinishMeasurementCommand", "do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_CompleteTool", "do Ribbon.ShowRibbonCommand Edit");
            return Assert.IsType<MeasurementModeViewModel>(_phone.Screen);
        }

        // A second layer measured over the first, their areas summed; cut and fill, depth and a cross section of the surface.
        [Fact]
        public async Task LayersCutAndFillDepthAndCrossSectionAreComputed()
        {
            await ClosedShape();
            await Type("do Ribbon.ShowRibbonCommand Layers", "do GoToLayersCalculatorCommand");
            Assert.Contains("dialog: Layers_Calculator_1_Layer_Dialog_Title", _out.ToString());
            await Type("press Ok", "do AddLayerCommand", "press Save_Prompt_Dont_Save_Button");
            await Taken(2);
            await Type("do Ribbon.SelectRibbonItemCommand Paths_Dot2Dot");
            await Taken(5);
            await Type("wait 1", "do FinishMeasurementCommand", "do Ribbon.ShowRibbonCommand Layers", "do GoToLayersCalculatorCommand");
            var calculator = Assert.IsType<Core.ViewModels.Measurement.Layers.LayersCalculatorViewModel>(_phone.Screen);
            Assert.Equal(2.0, calculator.TotalAreaSum, 1);
            await Type("do ItemMovedCommand Measurement_Layer_Sub_Layer_Name_Default");
            Assert.Equal(0.0, calculator.TotalAreaSum, 1);

            // Each surface screen is busy building its surface, which a loaded machine may still be doing, before its level can be set.
            await Type("back", "back", "do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_CutAndFill");
            await Until(() => _phone.Screen is MeasurementCutAndFillViewModel { IsBusy: false });
            await Type("do SetCutLevelCommand", "set Text 0.2", "press Ok");
            var cutAndFill = Assert.IsType<MeasurementCutAndFillViewModel>(_phone.Screen).SurfaceModelControl;
            Assert.Equal(0.4, cutAndFill.FillVolume, 1); // two surfaces of 1 m², 0.2 m below the level
            Assert.Equal(0.0, cutAndFill.CutVolume, 2);
            await Type("back", "do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_Depth");
            await Until(() => _phone.Screen is MeasurementDepthViewModel { IsBusy: false });
            await Type("do SetDepthLevelCommand", "set Text 0.3", "press Ok");
            Assert.Equal(0.6, Assert.IsType<MeasurementDepthViewModel>(_phone.Screen).SurfaceModelControl.DepthVolume, 1);

            await Type("back", "set SelectedPoint 0", "do Ribbon.ShowRibbonCommand View", "do Ribbon.SelectRibbonItemCommand View_CrossSection", "set SelectedPoint 22", "do EditModeConfirmCommand");
            Assert.Equal("Cross_Section_Run = 1.28m", Assert.IsType<MeasurementCrossSectionViewModel>(_phone.Screen).RunText);
        }

        // Cut and fill needs a closed perimeter: an open shape is refused with its message and the screen closes.
        [Fact]
        public async Task CutAndFillWithoutAPerimeterIsRefused()
        {
            await StartMeasuring("StartCloseShapeMeasurementCommand");
            await Taken(5);
            await Type("wait 1", "do FinishMeasurementCommand", "do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_CutAndFill");
            await Until(() => Said("dialog: Dialog_Surface_Error_Title | Dialog_Surface_Error_Body_No_Perimeter"));
            await Type("press Ok");
            await Until(() => _phone.Screen is MeasurementModeViewModel);
        }

        // A photo put behind the measurement, turned, placed at the drawing's scale and saved with it.
        [Fact]
        public async Task BackgroundImageIsPlacedScaledAndSavedWithTheMeasurement()
        {
            var home = await ClosedShape();
            var photo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "photo.png");
            await Type($"draw {photo} 400 300", "do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_EditBackground", $"pick {photo}", "do AddImageCommand",
                "do RotateClockwiseCommand", "do ApplyCommand");
            var background = home.BackgroundRenderer.Background;
            Assert.Equal((400, 300), (background.Image.Width, background.Image.Height));
            Assert.InRange(Math.Abs(background.Matrix.SkewX), 0.001, 0.01);
            Assert.Equal(0, background.Matrix.ScaleX, 6);

            await Type("do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Save");
            await Until(() => _phone.Screen is SaveMeasurementViewModel { IsBusy: false });
            await Type("do SaveCommand", "set InputValue Patio", "do ContinueCommand");
            await Until(() => home.CurrentSavedMeasurement != null);
            Assert.True(home.CurrentSavedMeasurement.MeasurementDto.HasBackground);
        }
    }
}
