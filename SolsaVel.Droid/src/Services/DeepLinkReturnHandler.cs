// Sends a deep link's JSON result back to the app that asked: its return link is opened with the result appended.
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.DeepLink.Models;

namespace SolsaVel.Droid.Services
{
    public class DeepLinkReturnHandler : IDeepLinkReturnHandler
    {
        public Task SendResult(DeepLinkQuery query, JObject response) => string.IsNullOrEmpty(query?.ReturnLink)
            ? Task.CompletedTask
            : Browser.OpenAsync(query.ReturnLink + Uri.EscapeDataString(response?.ToString(Formatting.None) ?? ""));
    }
}
