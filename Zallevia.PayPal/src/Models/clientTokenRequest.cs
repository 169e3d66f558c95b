/*
 * Body of the paypaltoken action; customer_id is its only field.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class clientTokenRequest
    {
        public string customer_id { get; set; }
    }
}
