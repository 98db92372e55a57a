using Microsoft.Maui.Storage;

namespace SolsaVel.Core.Services.Essentials
{
    /// <summary>
    /// Provides the <see cref="PickOptions"/> typed file types for the application cross platform
    /// </summary>
    public interface IFileTypeProvider
    {
        /// <summary>
        /// The supported <see cref="PickOptions"/> cad file types for iOS, Android and Windows. Magic bytes are currently unsupported.
        /// </summary>
        /// <returns></returns>
        public Dictionary<Microsoft.Maui.Devices.DevicePlatform, IEnumerable<string>> GetCADFileTypes();

        /// <summary>
        /// The supported <see cref="PickOptions"/> text file types for iOS, Android and Windows. Magic bytes are currently unsupported.
        /// </summary>
        /// <returns></returns>
        Dictionary<Microsoft.Maui.Devices.DevicePlatform, IEnumerable<string>> GetCSVFileTypes();
    }
}
