/*
 * Lets callers obtain HttpClient instances from a factory instead of constructing them.
 */
namespace SolsaVel.Core.Factories
{
    public interface IHttpClientFactory
    {
        HttpClient Create();
    }
}
