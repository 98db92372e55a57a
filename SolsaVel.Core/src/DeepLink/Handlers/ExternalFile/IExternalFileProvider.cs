/*
 * Contract that reads raw bytes synchronously from an absolute file path.
 */
namespace SolsaVel.Core.DeepLink.Handlers.ExternalFile;

public interface IExternalFileProvider
{
    byte[] GetData(string absolutePath);
}
