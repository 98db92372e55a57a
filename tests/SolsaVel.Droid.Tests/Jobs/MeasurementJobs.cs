// Jobs from the program's start, typed as the example takes them: a measurement streamed from the simulated
// device (the sample recording: a 1 m square), the tools that change its result, and its warnings, coach and rating.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BravaFen;
using MvvmCross;
using SolsaVel.Core.Audio;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Droid.Services;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class MeasurementJobs : PhoneJobs
    {
        public MeasurementJobs(ServerFixture server) : base(server) { }

        static BravodexPoint[] Corners(BravodexResult result) => result.Points.Where(p => p.IsDefaultPoint()).ToArray();

        [Fact]
        public async Task TheRecordedSquareComesBackAsAFourMetrePath()
        {
            var home = await Measure("ClosedShape");
            var result = home.CurrentSkiaResult;
            Assert.Equal(5, Corners(result.Result).Length);
            Assert.All(result.Result.Lengths, side => Assert.InRange(side.Length, 0.97, 1.03));
            Assert.InRange(result.Result.DistanceToDate, 3.95, 4.05);
            Assert.InRange(result.Result.DistanceClosed, 0, 0.02);
            Assert.Empty(result.Warnings);

            // The display options' dimension label size draws the labels smaller (XSmall) or larger (Large) than Medium.
            var medium = home.Renderer.Theme.LabelText.TextSize;
            Task LabelSize(int option) => Type("do ShowSettingsCommand", "do DisplayOptionsCommand", $"do Settings.6.SelectedOptionCommand {option}", "back", "back");
            await LabelSize(0);
            Assert.True(home.Renderer.Theme.LabelText.TextSize < medium);
            await LabelSize(3);
            Assert.True(home.Renderer.Theme.LabelText.TextSize > medium);
        }

        // What the head's audio service plays, as the app logs it.
        class Heard : BaseLoggingService
        {
            public readonly List<string> Played = [];
            public Heard() : base(TraceLevel.Verbose) { }
            public override void Log(TraceLevel level, string tag, string message, params object[] formats) { if (tag == nameof(AudioControlService)) Played.Add(message); }
        }

        [Fact]
        public async Task MuteAudioPlaysNoEffect()
        {
            await Start();
            var heard = new Heard();
            Logger.Singleton.RegisterLoggingService(heard);
            var audio = Mvx.IoCProvider.Resolve<IAudioControlService>();
            audio.Play(BravodexSFX.EndConfirm);
            MeasurementModeOptionSettings.MuteAudioEnabled = true;
            audio.Play(BravodexSFX.ClearCancel);
            Logger.Singleton.DeregisterLoggingService(heard);
            Assert.Equal(["Play EndConfirm"], heard.Played);
        }

        [Fact]
        public async Task AngleModeMeasuresTheSquaresCornerAngle()
        {
            var result = (await Measure("Angle")).CurrentSkiaResult;
            Assert.Equal(SolsaVel.Core.GarneRio.Models.MeasurementMode.AngleBetweenSurfaces, result.Mode);
            Assert.InRange(Assert.IsType<BravodexAngularResult>(result.SpecificResult).AngleNotch, 85, 95);
        }

        [Fact]
        public async Task FinishingBeforeAnyCornerCancelsTheMeasurement()
        {
            var home = await Measure("OpenShape", 0);
            Assert.Null(home.CurrentSkiaResult);
            Assert.False(home.IsMeasurementInProgress);
        }

        [Fact]
        public async Task ToolsChangeTheResult()
        {
            var home = await Measure("ClosedShape");
            var result = home.CurrentSkiaResult;
            Assert.False(result.Result.HasArea);
            await Type("do Ribbon.ShowRibbonCommand Edit", "do Ribbon.SelectRibbonItemCommand Edit_CompleteTool");
            Assert.InRange(Assert.IsType<BravodexPolygonAreaResult>(result.SpecificResult).Area, 0.97, 1.03);

            var before = Corners(result.Result).Select(p => p.XYZ.ToArray()).ToArray();
            await Type("do Ribbon.SelectRibbonItemCommand Edit_SquareUp", "do Ribbon.RibbonItems.Edit_SquareUp.SelectSubItemCommand Edit_SquareUp_High");
            Assert.True(result.Result.HasToolOfType(typeof(BravodexSquareUpTool)));
            Assert.NotEqual(before.SelectMany(v => v), Corners(result.Result).SelectMany(p => p.XYZ));

            // A tap on the far corner selects it; its label and height editors open from there.
            await Type("draw /tmp/measurement-jobs.png 540 960", "do CanvasSingleTapCommand 493,258", "do EditTagCommand", "do ConfirmCommand Corner A");
            Assert.Equal("Corner A", Corners(result.Result)[2].UserTag);
            await Type("do EditZValueCommand");
            var height = Assert.IsType<UnitValueEditViewModel>(_phone.Screen);
            Assert.Equal(Corners(result.Result)[2].XYZ[2], double.Parse(height.Value, System.Globalization.CultureInfo.InvariantCulture), 6);

            // Editing paths: the path splits at the selected corner and merges there again, then turns into a circle.
            await Type("back", "do Ribbon.SelectRibbonItemCommand Edit_Paths", "do CanvasSingleTapCommand 270,703", "do CanvasSingleTapCommand 493,258", "do EditModeSplitMergePathCommand");
            Assert.Equal(2, result.Result.Paths.Count);
            await Type("do CanvasSingleTapCommand 493,258", "do EditModeSplitMergePathCommand");
            Assert.Single(result.Result.Paths);
            await Type("do CanvasSingleTapCommand 270,703", "do EditModeChangePathCommand", "do SelectCommand Circle", "do ConfirmCommand");
            Assert.Equal(BravodexPath.BravodexPathType.Circle, Assert.Single(result.Result.Paths).PathType);
        }

        // The sample recording with its first side slid at half speed: twice as long, with a quarter of the acceleration.
        static string SlowFirstSide()
        {
            var rows = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "recordings", "sample-square.txt"))
                .Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split(' ').Select(int.Parse).ToArray()).ToList();
            var still = Enumerable.Range(0, 3).Select(i => rows.Take(300).Average(r => r[i])).ToArray();
            var slow = Enumerable.Range(0, 400).Select(t => rows[350 + t / 2].Select((v, i) => i < 3 ? (int)Math.Round(still[i] + (v - still[i]) / 4) : v).ToArray());
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, rows.Take(350).Concat(slow).Concat(rows.Skip(550)).Select(r => string.Join(' ', r)));
            return file;
        }

        [Fact]
        public async Task ASlowSideIsWarnedWithAdviceAndTheAdviceIsRated()
        {
            Environment.SetEnvironmentVariable("SOLSAVEL_DEVICE_RECORDING", SlowFirstSide());
            var home = await Measure("ClosedShape");
            var warning = Assert.Single(home.CurrentSkiaResult.Warnings);
            Assert.Equal(BravodexWarning.BravodexWarningType.LowSpeed, warning.WarningType);

            await Type("do BravodexCoachViewCommand Summary");
            var coach = Assert.IsType<BravodexCoachViewModel>(_phone.Screen);
            Assert.Equal(1, coach.TotalWarnings);
            Assert.Equal(1, coach.CurrentWarningsNumber);
            await Type("do ShowWarningDetailCommand LowSpeed");
            var detail = Assert.IsType<MeasurementWarningDetailViewModel>(_phone.Screen);
            Assert.Equal(FeedbackType.LowSpeed, detail.CurrentFeedbackItem.FeedbackType);
            Assert.Equal("WarnMsgSpeed", new FeedbackItemToLongMessageConverter().Convert(detail.CurrentFeedbackItem, typeof(string), null, null));

            await Type("do SelectThumbsValueCommand true");
            Assert.True(detail.ThumbsUpValue);
        }
    }
}
