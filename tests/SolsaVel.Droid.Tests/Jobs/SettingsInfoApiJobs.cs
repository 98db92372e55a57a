// Jobs from the program's start, typed as the example takes them: the app API (another app's intents), the settings
// screens and their persistence, the info screens, and the support request that falls back to an e-mail.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Networking;
using SkiaSharp;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.ViewModels.Settings.Items;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class SettingsInfoApiJobs : PhoneJobs
    {
        public SettingsInfoApiJobs(ServerFixture server) : base(server) { }

        string Answer => _out.ToString().Split('\n').LastOrDefault(l => l.StartsWith("answer: "));

        // Signed up and through onboarding, the simulated device found, registered and connected on the way.
        async Task HomeWithDevice()
        {
            await Start();
            await SignUpAndIn();
            await Type("do NoModuleCommand", "do OnFinishCommand", "wait 3", "do RegisterDeviceCommand 1");
            await Until(() => _phone.Screen is OnBoardingUnitsViewModel);
            await Type("do MetricSelectedCommand", "do OnFinishCommand");
        }

        [Fact]
        public async Task AppApiAnswersTheDeviceListAndAMeasurement()
        {
            await HomeWithDevice();
            await Type("intent com.bravodex.solsavel.DevList");
            Assert.Equal("answer: Ok | DevList=[   \"Bravodex2-2D93\" ]", Answer);
            await Type("intent com.bravodex.solsavel.Measure Mode=open Device=other");
            Assert.Equal("answer: Canceled | Error=UnsupportedDevice | ErrorCode=123", Answer);

            // The intent's options reach the measurement: a closed shape, answered as enhanced CSV with its area.
            await Type("intent com.bravodex.solsavel.Measure Mode=closed eCSV=true AppName=Tester", "wait 22", "do FinishMeasurementCommand");
            if (_out.ToString().Contains("dialog: Turn_On_Method_Prompt")) await Type("back");
            await Type("do ReturnAppApiCommand", "press Common_Yes");
            await Until(() => Answer.Contains("Measurement="));
            Assert.StartsWith("answer: Ok | Measurement={   \"Status\": \"OK\",   \"Mode\": \"closed\",   \"FlagWarnings\": false,   \"eCSV\": ", Answer);
            Assert.Contains("Area:m²", Answer);
        }

        [Fact]
        public async Task AppApiRefusesWithoutADeviceOrAMode()
        {
            await Home();
            await Type("intent com.bravodex.solsavel.DevList");
            Assert.Equal("answer: Canceled | Error=NoDevices | ErrorCode=131", Answer);
            await Type("intent com.bravodex.solsavel.Measure");
            Assert.Equal("answer: Canceled | Error=MissingMode | ErrorCode=120", Answer);
            await Type("intent com.bravodex.solsavel.Measure Mode=open");
            Assert.Equal("answer: Canceled | Error=NoDevices | ErrorCode=131", Answer);
        }

        [Fact]
        public async Task SettingsChangeAndPersistAfterARestart()
        {
            // A logo picked, turned and applied in the logo editor is saved as its crop and drawn in a PDF export's banner.
            await Measure("ClosedShape");
            var logo = Path.Combine(_data, "logo.png");
            using (var picked = new SKBitmap(640, 360))
            {
                picked.Erase(SKColors.Teal);
                File.WriteAllBytes(logo, picked.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            await Type("do ShowSettingsCommand", "pick " + logo, "do AddLogoCommand", "do RotateRightCommand", "do ApplyCommandAsync");
            Assert.True(Screen<SettingsViewModel>().LogoDidChange);
            using (var saved = SKBitmap.Decode(Screen<SettingsViewModel>().LogoPath)) Assert.Equal((1024, 1024), (saved.Width, saved.Height));
            await Type("back", "do Ribbon.ShowRibbonCommand File", "do Ribbon.SelectRibbonItemCommand File_Export", "do ExportPDFCommand", "do MainButtonCommand", "do ExportCommand");
            Assert.Matches(@"/Width 1024\s+/Height 1024", File.ReadAllText(await Shared(".pdf")));

            await Type("do ShowSettingsCommand", "do MeasuringUnitsCommand", "do SetMetricCommand false", "back",
                "do MeasuringOptionsCommand", "do Settings.17.SelectedCommand", "do Settings.18.SelectedCommand", "do Settings.1.SelectedOptionCommand 3", "back",
                "do TracePathElevationCommand", "do TrueHeightCommand", "do SaveCommand", "back",
                "do DisplayOptionsCommand", "do Settings.3.SelectedOptionCommand 1", "back",
                "do DeveloperOptionsCommand", "do Settings.8.SelectedCommand", "do Settings.1.SelectedCommand", "set IsTargetMode true", "do AddTargetCommand");
            Assert.Equal(2, Screen<TargetModeSettingsViewModel>().TargetList.Count);

            // The phone restarts from what its storage holds (a copy, so nothing is read from memory).
            var copy = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(_data, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(_data, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            await Start(copy);
            await Type("do ShowSettingsCommand", "do MeasuringUnitsCommand");
            Assert.False(Screen<MeasuringUnitsViewModel>().MetricSelected);
            await Type("back", "do MeasuringOptionsCommand");
            var options = Screen<MeasuringOptionsViewModel>().Settings;
            Assert.True(((SettingsItemSwitch)options[16]).On);
            Assert.Equal(Localisation.App_Device_Settings_Keep_Alive_Option_Five_Minutes, ((SettingsItemSubmenu)options[17]).Value);
            Assert.Equal(Localisation.Trace_Path_Elevation_True_Height_Title, ((SettingsItemValueCommand)options[9]).Value);
            await Type("back", "do DisplayOptionsCommand");
            Assert.Equal(1, ((SettingsItemMultiOption)Screen<AppDeviceSettingsViewModel>().Settings[2]).SelectedOption);
            await Type("back", "do DeveloperOptionsCommand");
            Assert.True(((SettingsItemSwitch)Screen<DeveloperOptionsViewModel>().Settings[7]).On);
            await Type("do Settings.1.SelectedCommand");
            Assert.Equal(2, Screen<TargetModeSettingsViewModel>().TargetList.Count);
        }

        // A logo turned in the editor and then cancelled goes back to the picked image, unturned.
        [Fact]
        public async Task CancellingATurnedLogoKeepsThePickedImage()
        {
            await Home();
            var logo = Path.Combine(_data, "logo.png");
            using (var picked = new SKBitmap(640, 360))
            {
                picked.Erase(SKColors.Teal);
                File.WriteAllBytes(logo, picked.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            await Type("do ShowSettingsCommand", "pick " + logo, "do AddLogoCommand", "do RotateRightCommand", "do CancelCommand");
            Assert.DoesNotContain("error: ", _out.ToString());
            Assert.Equal(640, Screen<Core.ViewModels.Imaging.ImageEditViewModel>().ImageToEdit.Width);
        }

        [Fact]
        public async Task InfoScreensShowTextLicencesShareAndLog()
        {
            await Home();
            await Type("do ShowSettingsCommand", "do DisplayOptionsCommand", "do Settings.3.SelectedOptionCommand 1", "back", "do ViewAppInfoCommand");
            Assert.Equal(Localisation.About_Copyright1, Screen<AppInfoViewModel>().CopyrightText);
            await Type("do ShowSoftwareLicensesCommand");
            await Until(() => !Screen<SoftwareLicensesViewModel>().Loading);
            Assert.Contains("<li>Newtonsoft.Json &ndash; MIT</li>", Screen<SoftwareLicensesViewModel>().HTML);
            Assert.Contains("<body style=\"background-color:#141218;color:white;\">", Screen<SoftwareLicensesViewModel>().HTML);
            await Type("back", "back", "do ViewTellAFriendCommand", "do ShowEmailCommand");
            Assert.Equal(Localisation.TellFriend_ShareText, Email.LastMessage.Body);
            await Type("do ShowFacebookCommand");
            Assert.Contains("browser: " + Localisation.Url_Facebook, _out.ToString());
            await Type("back", "do DeveloperOptionsCommand", "do Settings.3.SelectedCommand", "do ShareCommand");
            Assert.Contains("Manufacturer : ", Screen<ViewLogViewModel>().Log);
            Assert.Contains("(ViewLogViewModel) Dumping Log to View", File.ReadAllText(Assert.IsType<ShareFileRequest>(Share.LastRequest).File.FullPath));
            await Type("back", "do Settings.4.SelectedCommand");
            Assert.Contains("\"iss\":\"SolsaVel.Server\"", Screen<ViewAuthTokenViewModel>().AccessTokenDebugData);
        }

        [Fact]
        public async Task SupportRequestOfflineIsComposedAsAnEmailWithSettingsAndLog()
        {
            await Home();
            await Type("do ShowSettingsCommand", "do EmailSupportCommand", "set SupportMessage It stopped", "do SetCategoryCommand Device");
            try
            {
                await Type("net off", "do SendCommand", "press Support_Email_Fallback");
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            var email = Email.LastMessage;
            Assert.Equal(new[] { Localisation.Url_Support_Email }, email.To);
            Assert.Equal("Device\r\n\r\nIt stopped", email.Body);
            Assert.Equal(new[] { "BravodexSettings.msr", "Support-Log.txt" }, email.Attachments.Select(a => a.FileName));
            Assert.Contains("Manufacturer : SolsaVel example", File.ReadAllText(email.Attachments[1].FullPath));
        }

        [Fact]
        public async Task SupportRequestOnlineGoesToTheServerAndClosesTheForm()
        {
            await Home();
            await Type("do ShowSettingsCommand", "do EmailSupportCommand", "do SendCommand");
            Assert.IsType<SupportEmailViewModel>(_phone.Screen);
            await Type("set SupportMessage It stopped", "do SendCommand");
            await Until(() => _phone.Screen is SettingsViewModel);
            Assert.Contains("toast: " + Localisation.Support_Request_Submitted, _out.ToString());
        }
    }
}
