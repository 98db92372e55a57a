// The program's start as the example runs it: Android creates the Application, Setup initialises App, the app start shows the first screen.
using System;
using System.IO;
using System.Threading.Tasks;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Example;
using Xunit;

namespace SolsaVel.Droid.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public async Task FreshStartCountsTheLaunchAndShowsWelcome()
        {
            Environment.SetEnvironmentVariable("SOLSAVEL_DATA_DIR", Directory.CreateTempSubdirectory().FullName);

            var phone = await Phone.Start(TextWriter.Null);

            Assert.IsType<WelcomeViewModel>(Assert.Single(phone.Presenter.Stack));
            Assert.Equal(1, AppDeviceSettings.TotalLaunchCount);
        }
    }
}
