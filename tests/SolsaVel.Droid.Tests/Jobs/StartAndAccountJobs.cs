// Jobs from the program's start, typed as the example takes them: app start, onboarding, sign in/out, account, reset, deletion.
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using MvvmCross;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.Account;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.ViewModels.Settings;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    [Collection("Phone")]
    public class StartAndAccountJobs : PhoneJobs
    {
        public StartAndAccountJobs(ServerFixture server) : base(server) { }

        async Task Shown<T>()
        {
            await Until(() => _phone.Screen is T);
            Assert.IsType<T>(_phone.Screen);
        }

        async Task SignUpOnServer() => (await new HttpClient().PostAsJsonAsync(_server.BaseUrl + "Users", new { email = _email, password = "secret1", name = "Ann Smith" })).EnsureSuccessStatusCode();

        Task<HttpResponseMessage> SignInOnServer(string password) =>
            new HttpClient().PostAsJsonAsync(_server.BaseUrl + "app/login_user", new { email = _email, password });

        [Fact]
        public async Task RelaunchSignedInAfterOnboardingOpensHome()
        {
            await Start();
            await SignUpAndIn();
            await FinishOnboarding();
            await Start();
            Assert.IsType<MeasurementModeViewModel>(_phone.Screen);
            Assert.Equal(2, AppDeviceSettings.TotalLaunchCount);
        }

        [Fact]
        public async Task RelaunchSignedInBeforeOnboardingEndsStartsItAgain()
        {
            await Start();
            await SignUpAndIn();
            await Type("do CompletelyNewCommand", "do OnFinishCommand");
            Assert.IsType<OnBoardingHowToMeasureOneViewModel>(_phone.Screen);
            await Start();
            Assert.IsType<OnBoardingHaveUsedBravodexViewModel>(_phone.Screen);
        }

        [Fact]
        public async Task OnboardingStoresTheUnitsAndFinishes()
        {
            await Start();
            await SignUpAndIn();
            await Type("do NotNewCommand", "do OnFinishCommand");
            await Type(Enumerable.Repeat("do OnFinishCommand", 8).ToArray());
            await Type("do ImperialSelectedCommand", "do OnFinishCommand");
            Assert.IsType<MeasurementModeViewModel>(_phone.Screen);
            var preferences = Mvx.IoCProvider.Resolve<IPreferencesService>();
            Assert.True(preferences.Get("SelectedImperialUnits", false));
            Assert.True(preferences.Get("HasFinishedOnBoarding", false));
            Assert.Equal(OnBoardingSettings.OnBoardingChoiceEnum.NotNew, OnBoardingSettings.OnBoardingChoice);
        }

        [Fact]
        public async Task SignInStoresTheTokenAndSignOutDropsIt()
        {
            await Start();
            await SignUpAndIn();
            var storage = Mvx.IoCProvider.Resolve<ISecureStorageService>();
            Assert.NotNull((await storage.LoadAccessToken())?.AccessToken);
            await FinishOnboarding();
            await Type("do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do ProfileCommand", "press Yes_key");
            await Shown<WelcomeViewModel>();
            Assert.Null(await storage.LoadAccessToken());
        }

        // The server drops the app's session (a new sign-in for this device replaces it); the next account call opens re-auth.
        [Fact]
        public async Task ReauthRefusesAnEmptyPasswordThenSignsInAgain()
        {
            await Start();
            await SignUpAndIn();
            await FinishOnboarding();
            var storage = Mvx.IoCProvider.Resolve<ISecureStorageService>();
            var token = (await storage.LoadAccessToken()).AccessToken;
            var deviceId = Mvx.IoCProvider.Resolve<IDeviceInfoService>().DeviceID;
            (await new HttpClient().PostAsJsonAsync(_server.BaseUrl + "UserSessions", new { clientId = "test", grantType = "password", deviceId, username = _email, password = "secret1" })).EnsureSuccessStatusCode();
            await Type("do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do RegisterBravodexCommand", "wait 3", "do DeviceSelectedCommand 1");
            await Shown<ReauthViewModel>();
            await Until(() => Said("dialog: Verify_Bravodex_Device_Dialog_Failed"));
            await Type("press Ok", "do ContinueCommand");
            Assert.Contains("dialog: Common_Error | Login_Invalid_Password_Short", _out.ToString());
            await Type("press Ok", "set Password secret1", "do ContinueCommand");
            Assert.IsNotType<ReauthViewModel>(_phone.Screen);
            Assert.NotEqual(token, (await storage.LoadAccessToken()).AccessToken);
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithItsMessage()
        {
            await SignUpOnServer();
            await Start();
            await Type("do LoginCommand", $"set Email {_email}", "set Password wrong1", "do PrimaryCTACommand");
            Assert.Contains("dialog: Common_Error | Login_failed\nLogin_Warning_Wrong_Credentials", _out.ToString());
            Assert.IsType<LoginViewModel>(_phone.Screen);
        }

        [Fact]
        public async Task SignInWhileOfflineRetriesOnceOnline()
        {
            await SignUpOnServer();
            await Start();
            await Type("do LoginCommand", $"set Email {_email}", "set Password secret1");
            try
            {
                Connectivity.NetworkAccess = NetworkAccess.None;
                await Type("do PrimaryCTACommand", "do RetryCommand");
                Assert.IsType<DataDisconnectedViewModel>(_phone.Screen);
            }
            finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }
            await Type("do RetryCommand");
            await Shown<OnBoardingHaveUsedBravodexViewModel>();
        }

        [Fact]
        public async Task SignUpCreatesTheAccountOnTheServer()
        {
            await Start();
            await Type("do WhyDoINeedAccountCommand");
            Assert.IsType<WhyDoINeedAccountViewModel>(_phone.Screen);
            await Type("back", "do RegisterCommand", "set FullName Ann Smith", $"set Email {_email}", "set Password secret1", "set PasswordConfirm secret1", "do PrimaryCTACommand");
            Assert.Contains("dialog: Register_Success_Dialog_Title", _out.ToString());
            Assert.Contains("\"status\":1", await (await SignInOnServer("secret1")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ForgotPasswordRefusesABadEmailAndSendsTheReset()
        {
            await SignUpOnServer();
            await Start();
            await Type("do LoginCommand", "do ForgotPasswordCommand", "set Email not-an-email", "do ForgotPasswordCommand");
            Assert.False(Assert.IsType<ForgotPasswordViewModel>(_phone.Screen).IsEmailValid);
            Assert.DoesNotContain("dialog: Reset_Password", _out.ToString());
            await Type($"set Email {_email}", "do ForgotPasswordCommand");
            Assert.Contains("dialog: Reset_Password_Success_Dialog_Title", _out.ToString());
            await Type("press Ok");
            await Shown<LoginViewModel>();
        }

        [Fact]
        public async Task DeletionRemovesTheAccountOnTheServer()
        {
            await Start();
            await SignUpAndIn();
            await FinishOnboarding();
            await Type("do ShowSettingsCommand", "do AccountDeviceManagementCommand", "do DeleteAccountCommand", "set Password wrong1", "do DeleteCommand");
            await Until(() => ((AccountDeletionViewModel)_phone.Screen).ShowError);
            Assert.True(((AccountDeletionViewModel)_phone.Screen).ShowError);
            await Type("set Password secret1", "do DeleteCommand");
            await Until(() => Said("dialog: App_Device_Settings_Delete_Account_Dialog_Title"));
            await Type("press Ok");
            await Shown<WelcomeViewModel>();
            Assert.Contains("\"status\":0", await (await SignInOnServer("secret1")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UnitChosenForImperialKeepsTheMetricChoice()
        {
            await Start();
            await SignUpAndIn();
            await FinishOnboarding();
            await Type("do ShowSettingsCommand", "do MeasuringUnitsCommand");
            var metricArea = MeasuringUnitsSettings.AreaId;
            await Type("do SetMetricCommand false", "do SelectUnitTypeCommand Area");
            var id = ((MeasuringUnitsViewModel)_phone.Screen).SelectableUnits.First(u => !u.IsSelected).Unit.Id;
            await Type($"do SelectUnitCommand {id}");
            Assert.Equal(id, MeasuringUnitsSettings.AreaId);
            await Type("do SetMetricCommand true");
            Assert.Equal(metricArea, MeasuringUnitsSettings.AreaId);
            Assert.Equal(id, Mvx.IoCProvider.Resolve<IPreferencesService>().Get("AreaImperialId", 0));
        }
    }
}
