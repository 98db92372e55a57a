/*
 * Reports the app version and build number, plus the library and floorplan version strings.
 */
namespace SolsaVel.Core.Services
{
    public interface IAppVersionService
    {
        string GetVersionString();
        long GetBuildNumber();
        string GetVersionNumber();
        string GetBravodexLibVersionString();
        string GetFloorplanVersionString();
    }
}
