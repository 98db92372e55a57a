// The head's storage folder: the app's files folder.
namespace SolsaVel.Droid.Services
{
    public class FileSystem : Core.Services.FileSystem
    {
        public override string StoragePath => Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
    }
}
