// Stands in for OneSignalSDK.DotNet's Core.Models namespace, which the app imports but takes nothing from.
namespace OneSignalSDK.DotNet.Core.Models
{
    static class NamespaceMarker { }
}
