/*
 * Card fields used in requests and responses. Null properties are left out of the JSON, so a
 * request carrying only vault_id or only number and expiry sends just those fields.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Card
    {
        public string last_digits { get; set; }
        public string expiry { get; set; }
        public string brand { get; set; }
        public string type { get; set; }
        public string number { get; set; }
        public string security_code { get; set; }
        public Address billing_address { get; set; }
        public string name { get; set; }
        public Attributes attributes { get; set; }
        public string vault_id { get; set; }
    }
}
