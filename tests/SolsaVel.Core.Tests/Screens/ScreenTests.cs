using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using MvvmCross.ViewModels;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.Account;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.ViewModels.Settings.Items;
using Xunit;

namespace SolsaVel.Core.Tests.Screens;

[Collection(nameof(ScreenHost))]
public class ScreenTests
{
    // The app start as its view runs it: show the start screen, then its startup command.
    private static async Task<IMvxViewModel> StartApp(bool signedIn)
    {
        SignIn(signedIn);
        var start = await ScreenHost.Show<AppStartupViewModel>();
        await start.StartupCommand.ExecuteAsync();
        return ScreenHost.Presenter.Current;
    }

    // A user cached under "user_key" counts as signed in when the sign-in service holds none.
    private static void SignIn(bool signedIn)
    {
        if (signedIn) ScreenHost.Preferences.Set("user_key", new UserModel { ID = 1, Email = "user@example.com" });
        else ScreenHost.Preferences.Remove("user_key");
    }

    [Fact]
    public async Task StartWithoutStoredSignIn_ShowsWelcome()
        => Assert.IsType<WelcomeViewModel>(await StartApp(signedIn: false));

    [Fact]
    public async Task StartSignedInAfterOnboarding_ShowsHome()
    {
        OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.Finish;
        Assert.IsType<MeasurementModeViewModel>(await StartApp(signedIn: true));
    }

    [Fact]
    public async Task StartSignedInBeforeOnboarding_StartsOnboarding()
    {
        OnBoardingSettings.HasFinishedOnBoarding = false;
        OnBoardingSettings.IgnoreOnBoardingStageOnStartup = false;
        OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.HaveYouUsed;
        Assert.IsType<OnBoardingHaveUsedBravodexViewModel>(await StartApp(signedIn: true));
    }

    [Fact]
    public async Task Welcome_Register_OpensLoginInRegisterMode()
    {
        var welcome = Assert.IsType<WelcomeViewModel>(await StartApp(signedIn: false));
        await welcome.RegisterCommand.ExecuteAsync();
        Assert.False(Assert.IsType<LoginViewModel>(ScreenHost.Presenter.Current).IsLoginMode);
    }

    [Fact]
    public async Task Reauth_EmptyPassword_IsRefusedWithItsMessage()
    {
        SignIn(true);
        var reauth = await ScreenHost.Show<ReauthViewModel>();
        reauth.Password = string.Empty;
        await reauth.ContinueCommand.ExecuteAsync();
        Assert.Same(reauth, ScreenHost.Presenter.Current);
        Assert.Contains(ScreenHost.PlatformCalls, c => c.Method == "ShowOkAsync" && (string)c.Args[1] == "Login_Invalid_Password_Short");
    }

    [Fact]
    public async Task DataDisconnected_RetryClosesWithTrueOnlyOnceOnline()
    {
        Connectivity.NetworkAccess = NetworkAccess.None;
        var result = ScreenHost.Navigation.Navigate<DataDisconnectedViewModel, BoolReference>();
        var screen = ScreenHost.Presenter.Stack.OfType<DataDisconnectedViewModel>().Last();
        await screen.RetryCommand.ExecuteAsync();
        Assert.Same(screen, ScreenHost.Presenter.Current);
        Connectivity.NetworkAccess = NetworkAccess.Internet;
        await screen.RetryCommand.ExecuteAsync();
        Assert.True((await result).Value);
    }

    [Fact]
    public async Task MeasuringUnits_UnitChosenForImperial_KeepsMetricChoice()
    {
        var units = await ScreenHost.Show<MeasuringUnitsViewModel>();
        units.SetMetricCommand.Execute(false);
        units.SelectUnitTypeCommand.Execute(UnitTypes.Area);
        var metricArea = MeasuringUnitsSettings.AreaMetricId;
        var id = units.SelectableUnits.First(u => !u.IsSelected).Unit.Id;
        units.SelectUnitCommand.Execute(id);
        Assert.Equal(id, MeasuringUnitsSettings.AreaId);
        Assert.Equal(id, ScreenHost.Preferences.Get(nameof(MeasuringUnitsSettings.AreaImperialId), 0));
        units.SetMetricCommand.Execute(true);
        Assert.Equal(metricArea, MeasuringUnitsSettings.AreaId);
    }

    [Fact]
    public async Task DeveloperOptions_Switch_StoresDeveloperSetting()
    {
        var options = await ScreenHost.Show<DeveloperOptionsViewModel>();
        var before = DeveloperSettings.ShowClipRegion;
        options.Settings.OfType<SettingsItemSwitch>().First(s => s.Title == "Show clip region").SelectedCommand.Execute();
        Assert.Equal(!before, DeveloperSettings.ShowClipRegion);
        Assert.Equal(!before, ScreenHost.Preferences.Get(nameof(DeveloperSettings.ShowClipRegion), before));
    }
}
