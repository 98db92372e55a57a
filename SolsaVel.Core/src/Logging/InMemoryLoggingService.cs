/*
 * Keeps the most recent log lines in a list and writes them to Bravodex-Log.txt, in the app data
 * folder on Android or the Documents folder elsewhere. On construction, a background task reloads
 * the previous file, adds a new-session banner, and puts any lines logged in the meantime after
 * it. Log, Dump and AddLogLine share the list under LogLock. Flush, FlushAsync and the start-up
 * reload take FileLock before LogLock (through Dump), always in that order. Flush writes the lines
 * without device info, while Dump with its default argument puts a device, version and token
 * summary first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using MvvmCross;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Logging
{
    public class InMemoryLoggingService : BaseLoggingService
    {
        private ISecureStorageService? _secureStorageService;
        private ITokenComponent? _authTokenComponent;
        /// <summary>
        /// Set while a flush runs, so a second Flush or FlushAsync call returns at once instead of
        /// writing as well.
        /// </summary>
        private bool IsFlushing { get; set; }
        public ISecureStorageService? SecureStorageService => _secureStorageService ??= Mvx.IoCProvider!.Resolve<ISecureStorageService>();
        public ITokenComponent? AuthTokenComponent => _authTokenComponent ??= Mvx.IoCProvider!.Resolve<ITokenComponent>();

        private readonly string FileName = "Bravodex-Log.txt";
        /// <summary>
        /// Once the list holds more than MaxLines, the oldest BufferToClear lines are dropped in
        /// one step; see AddLogLine.
        /// </summary>
        private readonly int MaxLines = 1024;
        private readonly int BufferToClear = 512;
        private readonly object LogLock = new object();
        private readonly object FileLock = new object();
        private readonly List<string> _lines = new List<string>();

        public InMemoryLoggingService(TraceLevel level)
            : base(level)
        {
            // The constructor returns before this reload runs. Lines logged before the reload are
            // kept in early and re-added after the old file's content and the banner. If no file
            // exists, the list is left unchanged.
            _ = Task.Run(() =>
            {
                lock (FileLock)
                {
                    lock (LogLock)
                    {
                        var file = Path.Combine(GetLogPath(), FileName);

                        if (File.Exists(file))
                        {
                            var early = _lines.ToArray();
                            _lines.Clear();
                            _lines.AddRange(File.ReadAllLines(file));
                            
                            var now = DateTime.Now;
                            _lines.Add(string.Empty);
                            _lines.Add("**********************");
                            _lines.Add("**** New Session *****");
                            _lines.Add($"****   {now:dd-MM-yy}  *****");
                            _lines.Add($"****   {now:HH:mm:ss}  *****");
                            _lines.Add("**********************");
                            _lines.Add(string.Empty);
                            _lines.AddRange(early);
                        }
                    }
                }
            });
        }

        private string GetLogPath()
        {
            if (OperatingSystem.IsAndroid())
                return Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
        
        public override void Log(TraceLevel level, string tag, string message, params object[] formats)
        {
            if (formats != null && formats.Length > 0)
                AddLogLine($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}] ({tag}) {string.Format(message, formats)}");
            else
                AddLogLine($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}] ({tag}) {message}");
        }

        public override void Flush()
        {
            // A second Flush or FlushAsync call that starts while one is running returns here
            // without writing.
            if (IsFlushing)
                return;
            
            IsFlushing = true;

            try
            {
                lock (FileLock)
                {
                    var file = Path.Combine(GetLogPath(), FileName);
                    // Rewrites the whole file from the in-memory list each time, so the file
                    // matches the list. An IOException is ignored, and the lines stay in memory
                    // for the next flush.
                    File.WriteAllText(file, Dump(false).ToString(), Encoding.UTF8);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                IsFlushing = false;
            }
        }

        public override async Task FlushAsync(CancellationToken token)
        {
            if (IsFlushing)
                return;

            IsFlushing = true;

            StringBuilder lines;

            // A lock statement cannot contain await, so only the snapshot is taken under FileLock
            // and the write happens after the lock is released.
            lock (FileLock)
            {
                lines = Dump(false);
            }

            // If the token is already cancelled, the file is left untouched and IsFlushing is
            // cleared. Cancellation during the write surfaces as an exception after the finally
            // block resets IsFlushing.
            if (token.IsCancellationRequested)
            {
                IsFlushing = false;
                return;
            }

            var encodedText = Encoding.UTF8.GetBytes(lines.ToString());
            var file = Path.Combine(GetLogPath(), FileName);

            try
            {
                // FileMode.Create truncates an existing file, and the final true asks for
                // asynchronous I/O. Unlike Flush, this method does not catch IOException.
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await fs.WriteAsync(encodedText, 0, encodedText.Length, token);
                }
            }
            finally
            {
                IsFlushing = false;
            }
        }

        public StringBuilder Dump(bool prependDeviceInfo = true)
        {
            var str = new StringBuilder();

            lock (LogLock)
            {
                // The summary is built inside LogLock as well, so the header and the lines after
                // it come from one snapshot.
                if (prependDeviceInfo)
                    PrependDeviceInfo(str);

                foreach (string line in _lines)
                {
                    str.AppendLine(line);
                }
            }

            return str;
        }

        private void AddLogLine(string message)
        {
            lock (LogLock)
            {
                // With MaxLines 1024 and BufferToClear 512, a list of 1025 lines loses its first
                // 512 before the new line is added, leaving 514. It then grows back to 1025 before
                // the next trim.
                if (_lines.Count > MaxLines)
                    _lines.RemoveRange(0, BufferToClear);

                _lines.Add(message);
            }
        }

        /// <summary>
        /// The first Dump with device info resolves the device, version, secure storage and token
        /// services from the container. The token's validity dates are printed only when a token is
        /// present.
        /// </summary>
        private void PrependDeviceInfo(StringBuilder sb)
        {
            sb.AppendLine();
            
            sb.AppendLine($"Manufacturer : {DeviceInfo?.Manufacturer}");
            sb.AppendLine($"Model : {DeviceInfo?.Model}");
            sb.AppendLine($"OS : {DeviceInfo?.OSVersion}");
            sb.AppendLine($"Version : {VersionService?.GetVersionString()}");
            sb.AppendLine($"BravodexLib : {VersionService?.GetBravodexLibVersionString()}");
            sb.AppendLine($"FloorPlan : {VersionService?.GetFloorplanVersionString()}");
            sb.AppendLine();

            sb.AppendLine($"VersionTracking");
            sb.AppendLine($"\t\tIsFirstLaunchEver : {VersionTracking.IsFirstLaunchEver}");
            sb.AppendLine($"\t\tIsFirstLaunchForCurrentVersion : {VersionTracking.IsFirstLaunchForCurrentVersion}");
            sb.AppendLine($"\t\tIsFirstLaunchForCurrentBuild : {VersionTracking.IsFirstLaunchForCurrentBuild}");
            sb.AppendLine();

            sb.AppendLine($"\t\tCurrentVersion : {VersionTracking.CurrentVersion}");
            sb.AppendLine($"\t\tPreviousVersion : {VersionTracking.PreviousVersion}");
            sb.AppendLine($"\t\tFirstInstalledVersion : {VersionTracking.FirstInstalledVersion}");
            sb.AppendLine($"\t\tVersionHistory : [{string.Join(", ", VersionTracking.VersionHistory)}]");
            sb.AppendLine();

            sb.AppendLine($"\t\tFirstLaunchDate : {AppDeviceSettings.FirstLaunchDate}");
            sb.AppendLine($"\t\tTotalLaunchCount : {AppDeviceSettings.TotalLaunchCount}");
            sb.AppendLine();

            sb.AppendLine("API Status");
            sb.AppendLine($"\t\tSecureStorage : {SecureStorageService.CurrentSupport}");
            sb.AppendLine($"\t\tHasToken : {AuthTokenComponent.JwtToken != null}");
            if (AuthTokenComponent.JwtToken != null)
            {
                sb.AppendLine($"\t\tValid From : {AuthTokenComponent.JwtToken?.ValidFrom}");
                sb.AppendLine($"\t\tValid To : {AuthTokenComponent.JwtToken?.ValidTo}");
            }
            sb.AppendLine();
            sb.AppendLine();
        }
    }
}
