/*
 * Shows the in-memory application log and lets the user share it as a file. Initialize sets the
 * title and copies a single dump of the log into Log, which is not refreshed afterwards. The share
 * command takes a fresh dump, writes it to the cache folder and hands that file to the share
 * service as plain text.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.IO;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class ViewLogViewModel : BaseViewModel
    {
        private readonly IShareService _shareService;
        private readonly IFileSystem _fileSystem;

        private string _log;
        public string Log
        {
            get => _log;
            set => SetProperty(ref _log, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private IMvxAsyncCommand _shareCommand;
        public IMvxAsyncCommand ShareCommand => _shareCommand ?? (_shareCommand = new MvxAsyncCommand(OnShareCommand));

        public ViewLogViewModel(IShareService shareService, IFileSystem fileSystem, IMvxNavigationService navigationService) : base(navigationService)
        {
            _shareService = shareService;
            _fileSystem = fileSystem;
        }

        public override Task Initialize()
        {
            Title = Strings.Localisation.Log_View_Title;
            // The debug line is written before the dump, so if the in-memory service records debug
            // entries it appears at the end of the displayed log.
            Logger.Singleton.Debug(nameof(ViewLogViewModel), "Dumping Log to View");
            var logger = Logger.Singleton.GetLoggingService<InMemoryLoggingService>();
            Log = logger.Dump().ToString();
            return base.Initialize();
        }

        private Task OnShareCommand()
        {
            // The share dump is taken at share time, so it can include entries logged after the
            // screen opened, this info line among them.
            Logger.Singleton.Info(nameof(ViewLogViewModel), "Preparing Log for Sharing");
            var logFileName = "Support-Log.txt";
            // This uses the same cache file name as the support email form, so each of them
            // overwrites whatever the other last wrote.
            var file = Path.Combine(_fileSystem.CachePath, logFileName);
            var logger = Logger.Singleton.GetLoggingService<InMemoryLoggingService>();
            var log = logger.Dump();
            File.WriteAllText(file, log.ToString());

            return _shareService.ShareFile("Send App Log", file, "text/plain");
        }
    }
}
