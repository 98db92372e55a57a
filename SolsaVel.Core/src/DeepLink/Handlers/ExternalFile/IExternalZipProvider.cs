/*
 * Contract that asynchronously maps an absolute path to a string, with a separate CleanUp call.
 */
namespace SolsaVel.Core.DeepLink.Handlers.ExternalFile;

public interface IExternalZipProvider
{
    Task<string> GetData(string absolutePath);
    void CleanUp();
}
