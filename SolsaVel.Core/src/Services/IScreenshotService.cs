/*
 * Takes a screenshot for a view-model type and a string parameter.
 */
namespace SolsaVel.Core.Services
{
    public interface IScreenshotService
    {
        Task Screenshot(Type vm, string param);
    }
}
