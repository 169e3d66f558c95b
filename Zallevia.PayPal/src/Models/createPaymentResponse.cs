using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    /// <summary>
    /// An order as the gateway returns it from create, confirm, authorize and capture.
    /// </summary>
    public class createPaymentResponse
    {
        public string id { get; set; }
        public string intent { get; set; }
        public string status { get; set; }
        public Payment_Source payment_source { get; set; }
        public Purchase_Units[] purchase_units { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Purchase_Units
    {
        public string reference_id { get; set; }
        public string invoice_id { get; set; }
        public Amount amount { get; set; }
        public Payments payments { get; set; }
    }
}
