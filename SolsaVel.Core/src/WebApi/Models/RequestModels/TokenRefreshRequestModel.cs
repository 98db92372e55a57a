/*
 * Refresh body; with no JsonProperty attributes, its key names follow the serializer settings.
 */
namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class TokenRefreshRequestModel
    {
        public string ClientId { get; set; }

        public string DeviceId { get; set; }
    }
}
