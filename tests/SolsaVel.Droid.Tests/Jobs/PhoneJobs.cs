// What every job test does with the phone: a start on its own data folder, typed lines, waits for what runs in the background,
// sign-up and onboarding as a new user types them; afterwards the account goes, and the one simulated device with it.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Tests.Data;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Example;
using Xunit;

namespace SolsaVel.Droid.Tests.Jobs
{
    public abstract class PhoneJobs : IDisposable
    {
        protected readonly ServerFixture _server;
        protected readonly StringWriter _out = new();
        protected readonly string _email = $"{Guid.NewGuid():N}@example.com";
        protected readonly string _data = Directory.CreateTempSubdirectory().FullName;
        protected Phone _phone;

        protected PhoneJobs(ServerFixture server) => _server = server;

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("SOLSAVEL_DEVICE_RECORDING", null);
            new HttpClient().PostAsJsonAsync(_server.BaseUrl + "app/delete_end_user", new { email = _email, password = "secret1" }).Wait();
        }

        protected async Task Start(string data = null)
        {
            Environment.SetEnvironmentVariable("SOLSAVEL_DATA_DIR", data ?? _data);
            _phone = await Phone.Start(_out);
        }

        protected async Task Type(params string[] lines)
        {
            foreach (var line in lines) await _phone.Execute(line);
        }

        // Waits (as long as a loaded machine may need) for what the device, a request or a closing screen is still doing.
        protected async Task Until(Func<bool> done, int seconds = 90)
        {
            for (var until = DateTime.UtcNow.AddSeconds(seconds); !done() && DateTime.UtcNow < until;) await Type("wait 0.1");
            Assert.True(done(), _out.ToString());
        }

        // The file the export wrote and handed to the share sheet.
        protected async Task<string> Shared(string extension)
        {
            await Until(() => Share.LastRequest is ShareMultipleFilesRequest r && r.Files[0].FullPath.StartsWith(_data) && r.Files[0].FullPath.EndsWith(extension));
            var file = Assert.Single(Assert.IsType<ShareMultipleFilesRequest>(Share.LastRequest).Files).FullPath;
            Assert.Equal(Path.Combine(_data, "cache", "Export", "Bravodex Export" + extension), file);
            return file;
        }

        protected bool Said(string text) => _out.ToString().Contains(text);

        protected T Screen<T>() => Assert.IsType<T>(_phone.Screen);

        protected Task SignUpAndIn() => Type("do RegisterCommand", "set FullName Ann Smith", $"set Email {_email}", "set Password secret1",
            "set PasswordConfirm secret1", "do PrimaryCTACommand", "press Ok", "do PrimaryCTACommand");

        protected Task FinishOnboarding() => Type(Enumerable.Repeat("do OnFinishCommand", 10).ToArray());

        // A new user signed up and through onboarding without a device: the measuring screen.
        protected async Task Home()
        {
            await Start();
            await SignUpAndIn();
            await Type("do NotNewCommand");
            await FinishOnboarding();
            Screen<MeasurementModeViewModel>();
        }

        // Home, then the measurement type picked and the simulated device added; it streams its recording (a 1 m square)
        // until the given number of corners is measured (the recording has five), and the measurement is finished.
        protected async Task<MeasurementModeViewModel> Measure(string type, int corners = 5)
        {
            await Home();
            await Type("do StartMeasurementCommand", "do NoSelectedCommand", "back", "do StartMeasurementCommand", $"do ReturnMeasurementType {type}", "do AddDeviceCommand");
            await Until(() => _phone.Screen is RegisterBravodexDeviceViewModel { HasFoundDevice: true });
            await Type("do DeviceSelectedCommand 1");
            await Until(() => _phone.Screen is TakeMeasurementViewModel take && (take.LastMeasurementResult?.Result?.Points.Count(p => p.IsDefaultPoint()) ?? 0) >= corners);
            await Type("do FinishMeasurementCommand");
            return Screen<MeasurementModeViewModel>();
        }
    }
}
