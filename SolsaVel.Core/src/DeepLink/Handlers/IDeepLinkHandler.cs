/*
 * Disposable contract that turns a DeepLinkQuery into a JSON object and states whether a return
 * link is required.
 */
using SolsaVel.Core.DeepLink.Models;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers;

public interface IDeepLinkHandler : IDisposable
{
    bool RequiredReturnLink { get; }
    
    Task<JObject> HandleAsync(DeepLinkQuery query);
}
