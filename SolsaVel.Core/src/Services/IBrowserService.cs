/*
 * Opens the given URL in a browser, asynchronously.
 */
namespace SolsaVel.Core.Services
{
    public interface IBrowserService
    {
        Task OpenBrowser(string url);
    }
}
