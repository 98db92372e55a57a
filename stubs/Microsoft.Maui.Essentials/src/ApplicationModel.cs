// Stands in for Microsoft.Maui.Essentials' ApplicationModel (MainThread, AppInfo, VersionTracking, Browser, permission types): runs on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    /// <summary>There is no UI thread here: the calling thread counts as the main thread and work runs inline.</summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
    }

    /// <summary>The app is the entry assembly: its version.</summary>
    public static class AppInfo
    {
        static AssemblyName App => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();
        public static Version Version => App.Version ?? new Version(1, 0);
        public static string VersionString => Version.ToString(3 - (Version.Build < 0 ? 1 : 0));
        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }

    /// <summary>Launch history of versions and builds, kept in Preferences.</summary>
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions", BuildsKey = "VersionTracking.Builds";
        static List<string> _versions, _builds;

        public static bool IsFirstLaunchEver { get; private set; }
        public static bool IsFirstLaunchForCurrentVersion { get; private set; }
        public static bool IsFirstLaunchForCurrentBuild { get; private set; }
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
        public static string PreviousVersion => Previous(Versions);
        public static string PreviousBuild => Previous(Builds);
        public static string FirstInstalledVersion => Versions.FirstOrDefault();
        public static string FirstInstalledBuild => Builds.FirstOrDefault();
        public static IReadOnlyList<string> VersionHistory => Versions;
        public static IReadOnlyList<string> BuildHistory => Builds;

        static List<string> Versions { get { Track(); return _versions; } }
        static List<string> Builds { get { Track(); return _builds; } }

        static string Previous(List<string> history) => history.Count >= 2 ? history[^2] : null;

        /// <summary>Records this launch once per process; later calls do nothing.</summary>
        public static void Track()
        {
            if (_versions != null)
                return;
            IsFirstLaunchEver = !Preferences.ContainsKey(VersionsKey);
            _versions = Load(VersionsKey, CurrentVersion, out bool newVersion);
            _builds = Load(BuildsKey, CurrentBuild, out bool newBuild);
            IsFirstLaunchForCurrentVersion = newVersion;
            IsFirstLaunchForCurrentBuild = newBuild;
        }

        static List<string> Load(string key, string current, out bool isNew)
        {
            var history = Preferences.Get(key, string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
            isNew = history.LastOrDefault() != current;
            if (isNew)
            {
                history.Remove(current);
                history.Add(current);
                Preferences.Set(key, string.Join("|", history));
            }
            return history;
        }
    }

    /// <summary>Opens nothing: keeps the last address asked for.</summary>
    public static class Browser
    {
        public static Uri LastUri { get; private set; }
        public static Task<bool> OpenAsync(string uri)
        {
            LastUri = new Uri(uri, UriKind.RelativeOrAbsolute); // the app's hidden strings leave a key where the address would be
            return Task.FromResult(true);
        }
    }
}
