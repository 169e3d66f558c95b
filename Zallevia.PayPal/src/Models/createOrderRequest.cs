/*
 * Body of the create order action, deserialized and passed on whole.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class createOrderRequest
    {
        public string intent { get; set; }
        public Purchase_Units[] purchase_units { get; set; }
        public Payment_Source payment_source { get; set; }
    }
}
