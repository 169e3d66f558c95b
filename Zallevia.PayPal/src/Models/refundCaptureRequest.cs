/*
 * Body of a capture refund request.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    /// <summary>
    /// Unset fields are left out of the JSON, so amount, invoice_id and note_to_payer are each
    /// optional in what is sent.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class refundCaptureRequest
    {
        public Amount amount { get; set; }
        public string invoice_id { get; set; }
        public string note_to_payer { get; set; }
    }
}
