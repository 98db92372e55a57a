/*
 * GET query for a subscription email carrying a user id, a subscription name and two link strings.
 * The route placeholders use the C# property names Subscription, ToC and Pay rather than the JSON
 * keys, so keep them in step when renaming.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("GET", "subscription_email?user_id={UserId}&subscription_name={Subscription}&toc_link={ToC}&pay_link={Pay}")]
    public class GetSubscriptionEmailRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        
        [JsonProperty("subscription_name")]
        public string Subscription { get; set; }
        
        [JsonProperty("toc_link")]
        public string ToC { get; set; }
        
        [JsonProperty("pay_link")]
        public string Pay { get; set; }
    }
}
