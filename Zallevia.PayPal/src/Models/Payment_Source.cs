/*
 * Payment source sent with order, confirm and token requests.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    /// <summary>
    /// Null members are dropped, so only a card or only a customer can be sent.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]

    public class Payment_Source
    {
        public Card card { get; set; }
        public Customer customer { get; set; }
    }
}
