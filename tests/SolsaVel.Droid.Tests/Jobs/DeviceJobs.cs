// Jobs from the program's start, typed as the example takes them: find and connect the simulated device, register it,
// its details (battery, firmware, turn-on method, PIN, removal) and a firmware update run to the device.
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using MvvmCross;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.BravodexDevice.Models;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Droid.Services;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class DeviceJobs : PhoneJobs
    {
        const string Serial = "M2A1002D93", Device = "Bravodex2-2D93";

        public DeviceJobs(ServerFixture server) : base(server) { }

        // The link ends as closing the app ends it, and the device is as it came.
        public override void Dispose()
        {
            CloseLink();
            (SimulatedDevice.Current.FirmwareVersion, SimulatedDevice.Current.UsbConnected, SimulatedDevice.Current.TurnOnMethod, SimulatedDevice.Current.AnswersConfig) = ("2.21", false, new byte[] { 0xC5, 0x06 }, true);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            base.Dispose();
        }

        static void CloseLink()
        {
            if (Mvx.IoCProvider?.CanResolve<IBluetoothConnectionService>() == true) Mvx.IoCProvider.Resolve<IBluetoothConnectionService>().Disconnect().Wait();
            SimulatedDevice.Current.Drop(null);
        }

        static DialogService Dialogs => (DialogService)Mvx.IoCProvider.Resolve<IDialogService>();

        Task<JsonNode> Post(string route, object body) => new HttpClient().PostAsJsonAsync(_server.BaseUrl + route, body)
            .ContinueWith(r => JsonNode.Parse(r.Result.Content.ReadAsStringAsync().Result));

        async Task<string[]> SerialsOnAccount() => (await Post("app/login_user", new { email = _email, password = "secret1" }))["result"]["modules"].AsArray().Select(m => (string)m["serial_no"]).ToArray();

        async Task StartSignedIn()
        {
            CloseLink();
            await Start();
            await SignUpAndIn();
        }

        // Runs the steps while the simulated device is registered to another user's account.
        async Task OnAnotherAccount(Func<Task> steps)
        {
            var other = await Post("Users", new { email = $"{Guid.NewGuid():N}@example.com", password = "secret2", name = "Bob" });
            await Post("app/register_module_for_user", new { user_id = (int)other["userId"], serial_no = Serial, module_name = Device, password = "123456" });
            try
            {
                await steps();
            }
            finally { await Post("app/delete_end_user", new { email = (string)other["email"], password = "secret2" }); }
        }

        // Onboarding without a device yet: the connect screen scans and lists the simulated device.
        async Task OpenOnboardingSearch()
        {
            await StartSignedIn();
            await Type("do NoModuleCommand", "do OnFinishCommand");
            await Until(() => _phone.Screen is OnBoardingConnectDeviceViewModel { HasDevices: true });
        }

        // Then a tap connects and registers it.
        async Task OnboardWithDevice()
        {
            await OpenOnboardingSearch();
            await Type($"do RegisterDeviceCommand {Device}");
            await Until(() => _phone.Screen is OnBoardingUnitsViewModel);
        }

        // Onboarding without a device, then the simulated device picked where settings add one.
        async Task PickDeviceInSettings()
        {
            CloseLink();
            await Home();
            await Type("do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do RegisterBravodexCommand");
            await Until(() => _phone.Screen is RegisterBravodexDeviceViewModel { HasFoundDevice: true });
            await Type($"do DeviceSelectedCommand {Device}");
        }

        async Task<BravodexDeviceDetailsViewModel> OpenDeviceDetails()
        {
            await Type("do MetricSelectedCommand", "do OnFinishCommand", "do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do DeviceDetailsCommand");
            await Until(() => Said("dialog: Firmware_Dialog_UpdateAvailable_Title"));
            await Type("press Update_Firmware_UpdateAvailable_DialogNextTimeText");
            return Screen<BravodexDeviceDetailsViewModel>();
        }

        [Fact]
        public async Task OnboardingFindsConnectsAndReadsTheDevice()
        {
            SimulatedDevice.Current.TurnOnMethod = new byte[] { 0xFF, 0xFF };
            await OnboardWithDevice();
            var module = Mvx.IoCProvider.Resolve<ICalnoFen>().CurrentModule();
            Assert.Equal((Serial, Device), (module.SerialNumber, module.Name));
            await Until(() => module.LastKnownFirmwareVersion?.Name == "2.21");
            Assert.Equal(new[] { Serial }, await SerialsOnAccount());
            // The turn-on method is read from the device before the link closes for the account call.
            Assert.Equal(TurnOnMethod.Rotate, AppDeviceSettings.LastConnectedTurnOnMethod);
        }

        // A device on another account is refused in onboarding: the user is told, the connecting message goes and the search goes on.
        [Fact]
        public async Task OnboardingWithADeviceOnAnotherAccountTellsAndSearchesOn()
        {
            await OnAnotherAccount(async () =>
            {
                await OpenOnboardingSearch();
                await Type($"do RegisterDeviceCommand {Device}");
                await Until(() => Said("dialog: Verify_Bravodex_Device_Dialog_Registration_Fail_Title"));
                await Type("press Ok");
                await Until(() => Dialogs.ConstantMessages.Count == 0 && CrossBluetoothLE.Current.Adapter.IsScanning);
                Screen<OnBoardingConnectDeviceViewModel>();
                Assert.Null(Mvx.IoCProvider.Resolve<ICalnoFen>().CurrentModule());
            });
        }

        // Leaving the onboarding page while the device is read for registration ends it; the connecting message goes with it.
        [Fact]
        public async Task LeavingOnboardingDuringRegistrationRemovesTheConnectingMessage()
        {
            SimulatedDevice.Current.AnswersConfig = false;
            await OpenOnboardingSearch();
            var requests = SimulatedDevice.Current.Writes.Count(w => w.Data[0] == 0xCF);
            await Type($"do RegisterDeviceCommand {Device}");
            await Until(() => SimulatedDevice.Current.Writes.Count(w => w.Data[0] == 0xCF) > requests);
            await Type("back");
            await Until(() => Said("dialog: Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title"));
            await Type("press Ok");
            await Until(() => Dialogs.ConstantMessages.Count == 0);
        }

        // A search left after it found Bluetooth off no longer refreshes its list, on the onboarding page and where settings add a device.
        [Fact]
        public async Task LeavingADeviceSearchWithBluetoothOffStopsItsListRefresh()
        {
            var bluetooth = (BluetoothLE)CrossBluetoothLE.Current;
            var refreshed = 0;
            try
            {
                await StartSignedIn();
                bluetooth.State = BluetoothState.Off;
                await Type("do NoModuleCommand", "do OnFinishCommand");
                await Until(() => Said("dialog: Add_Bravodex_Device_No_Bluetooth_Dialog_Title"));
                var onboarding = Screen<OnBoardingConnectDeviceViewModel>();
                await Type("press Ok", "do BackCommand");
                onboarding.PropertyChanged += (_, e) => refreshed += e.PropertyName == nameof(onboarding.HasDevices) ? 1 : 0;

                await Type("do NotNewCommand");
                await FinishOnboarding();
                await Type("do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do RegisterBravodexCommand");
                await Until(() => _phone.Screen is RegisterBravodexDeviceViewModel && _out.ToString().Split("dialog: Add_Bravodex_Device_No_Bluetooth_Dialog_Title").Length == 3);
                var settings = Screen<RegisterBravodexDeviceViewModel>();
                await Type("press Ok", "back");
                settings.PropertyChanged += (_, e) => refreshed += e.PropertyName == nameof(settings.HasFoundDevice) ? 1 : 0;
                await Type("wait 2");
                Assert.Equal(0, refreshed);
            }
            finally { bluetooth.State = BluetoothState.On; }
        }

        [Fact]
        public async Task RemovingADeviceOfflineWaitsOnDataDisconnectedThenGoesAhead()
        {
            await OnboardWithDevice();
            await Type("do MetricSelectedCommand", "do OnFinishCommand", "do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do SelectBravodexCommand");
            Connectivity.NetworkAccess = NetworkAccess.None;
            await Type($"do DeletedModuleCommand {Device}", "press Common_Yes", "do RetryCommand");
            Screen<DataDisconnectedViewModel>();
            Assert.Equal(new[] { Serial }, await SerialsOnAccount());
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            await Type("do RetryCommand");
            await Until(() => Said("toast: Select_Bravodex_Device_Remove_Toast_Success"));
            Assert.Empty(Screen<SelectBravodexDeviceViewModel>().Modules);
            Assert.Empty(await SerialsOnAccount());
        }

        [Fact]
        public async Task AddDeviceFromSettingsRegistersItToTheAccount()
        {
            await PickDeviceInSettings();
            await Until(() => _phone.Screen is BravodexDeviceAddedViewModel);
            await Type("do ContinueCommand");
            Screen<TurnOnMethodInstructionViewModel>();
            Assert.Equal(Serial, Mvx.IoCProvider.Resolve<ICalnoFen>().CurrentModule().SerialNumber);
            Assert.Equal(new[] { Serial }, await SerialsOnAccount());
        }

        [Fact]
        public async Task ADeviceOnAnotherAccountIsRefused()
        {
            await OnAnotherAccount(async () =>
            {
                await PickDeviceInSettings();
                await Until(() => Said("dialog: Verify_Bravodex_Device_Dialog_Failed_Title"));
                Assert.Null(Mvx.IoCProvider.Resolve<ICalnoFen>().CurrentModule());
            });
        }

        [Fact]
        public async Task DeviceDetailsShowTheDeviceAndChangeIt()
        {
            await OnboardWithDevice();
            var details = await OpenDeviceDetails();
            Assert.Equal(("2.21", 3.95, Serial), (details.FirmwareVersion, Math.Round(details.BatteryVoltage, 2), details.SerialNumber));
            Assert.Equal("Verify_Bravodex_Device_Status_Connected", details.StatusText);

            // The level can be changed once the device has answered with its own, which a loaded machine may still be reading.
            await Until(() => details.CanChangeDoubleTap);
            await Type("do SetDoubleTapCommand High");
            Assert.Equal(DoubleTapLevel.High, details.DoubleTapSensitivity);
            Assert.Equal(new byte[] { 0xC5, 0x04 }, SimulatedDevice.Current.Writes.Last(w => w.Characteristic == "Command" && w.Data[0] == 0xC5).Data);

            await Type("do GeneratePasswordCommand", "do SubmitPasswordCommand");
            Assert.True(Said("toast: Bravodex_Device_Details_Submit_Password_Success_Toast"));
            Assert.Equal(1, (int)(await Post("app/use_module", new { serial_no = Serial, password = details.PasswordInput }))["status"]);

            await Type("do RemoveDeviceCommand", "press Common_Yes");
            await Until(() => _phone.Screen is AccountAndDeviceManagementViewModel);
            Assert.False(Mvx.IoCProvider.Resolve<ICalnoFen>().HasBravodexModule());
            Assert.Empty(await SerialsOnAccount());
        }

        // After a measurement with a double-tap device the app offers the turn-on method; the change is written to the device.
        [Fact]
        public async Task TurnOnPromptAfterAMeasurementSetsRotate()
        {
            await OnboardWithDevice();
            await Type("do MetricSelectedCommand", "do OnFinishCommand", "do StartMeasurementCommand", "do NoSelectedCommand", "back",
                "do StartMeasurementCommand", "do ReturnMeasurementType OpenShape", "wait 5", "do FinishMeasurementCommand");
            await Until(() => Said("dialog: Turn_On_Method_Prompt_Dialog_Title"));
            await Type("press Turn_On_Method_Prompt_Dialog_Option_Change", "do RotateSelectedCommand", "do ApplyCommand");
            await Until(() => _phone.Screen is MeasurementModeViewModel);
            Assert.True(Said("toast: Bravodex_Device_Details_Rotate_Success_Toast"));
            Assert.Equal(new byte[] { 0xFF, 0xFF }, SimulatedDevice.Current.Writes.Last(w => w.Characteristic == "Command" && w.Data.Length == 2).Data);
        }

        // With Bluetooth gone before Apply the device keeps its method, and the screen does not report Rotate as set.
        [Fact]
        public async Task TurnOnPromptWithBluetoothOffDoesNotReportRotate()
        {
            var bluetooth = (BluetoothLE)CrossBluetoothLE.Current;
            try
            {
                await OnboardWithDevice();
                await Type("do MetricSelectedCommand", "do OnFinishCommand", "do StartMeasurementCommand", "do NoSelectedCommand", "back",
                    "do StartMeasurementCommand", "do ReturnMeasurementType OpenShape", "wait 5", "do FinishMeasurementCommand");
                await Until(() => Said("dialog: Turn_On_Method_Prompt_Dialog_Title"));
                await Type("press Turn_On_Method_Prompt_Dialog_Option_Change", "do RotateSelectedCommand");
                var change = Screen<ChangeTurnOnMethodViewModel>();
                bluetooth.State = BluetoothState.Off;
                await Type("do ApplyCommand");
                await Until(() => change.HasReturned);
                Assert.NotEqual(DoubleTapLevel.Rotate, change.Result);
                Assert.Equal(new byte[] { 0xC5, 0x06 }, SimulatedDevice.Current.TurnOnMethod);
            }
            finally { bluetooth.State = BluetoothState.On; }
        }

        [Fact]
        public async Task FirmwareUpdateRunsToTheDeviceAndAppliesTheCalibration()
        {
            SimulatedDevice.Current.UsbConnected = true;
            await OnboardWithDevice();
            await OpenDeviceDetails();
            await Type("do UpdateFirmwareCommand");
            await Until(() => _phone.Screen is UpdateFirmwareViewModel { UpdateFirmwareViewState: UpdateFirmwareViewState.UpdateAvailable });
            var update = Screen<UpdateFirmwareViewModel>();
            Assert.Equal(("2.21", "2.25", true), (update.CurrentFirmwareVersion.Name, update.LatestFirmwareVersion.Name, update.IsPluggedInViaUsb));

            await Type("do UpdateFirmwareCommand");
            await Until(() => update.UpdateFirmwareViewState == UpdateFirmwareViewState.UpToDate, 60);
            Assert.Equal(("2.25", 100), (update.CurrentFirmwareVersion.Name, update.Progress));
            Assert.Equal("2.25", SimulatedDevice.Current.FirmwareVersion);
            Assert.Contains(SimulatedDevice.Current.Writes, w => w.Characteristic == "FirmwareData" && Encoding.Latin1.GetString(w.Data).Contains("CALF"));
        }

        [Fact]
        public async Task FirmwareUpdateWaitsForUsbPower()
        {
            await OnboardWithDevice();
            await OpenDeviceDetails();
            await Type("do UpdateFirmwareCommand");
            await Until(() => _phone.Screen is UpdateFirmwareViewModel { UpdateFirmwareViewState: UpdateFirmwareViewState.UpdateAvailable, ConnectToUsbWarningVisible: true });
            Assert.False(Screen<UpdateFirmwareViewModel>().UpdateFirmwareCommand.CanExecute());
        }
    }
}
