// The app's version and build (Essentials' AppInfo) and the versions of the measurement and floor plan engines.
using Microsoft.Maui.ApplicationModel;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class AppVersionService : IAppVersionService
    {
        public string GetVersionString() => $"{AppInfo.VersionString} ({AppInfo.BuildString})";
        public long GetBuildNumber() => long.Parse(AppInfo.BuildString);
        public string GetVersionNumber() => AppInfo.VersionString;
        public string GetBravodexLibVersionString() => BravaFen.BravodexEngine.Version;
        public string GetFloorplanVersionString() => global::SytaRia.Settings.Version.Current.ToString();
    }
}
