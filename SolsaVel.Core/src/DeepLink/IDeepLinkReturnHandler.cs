/*
 * Contract that delivers a JSON response for a deep-link query.
 */
using SolsaVel.Core.DeepLink.Models;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink;

public interface IDeepLinkReturnHandler
{
    Task SendResult(DeepLinkQuery query, JObject response);
}
