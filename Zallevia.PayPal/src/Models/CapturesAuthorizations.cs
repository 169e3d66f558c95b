/*
 * Newtonsoft.Json shapes for PayPal's capture-authorization call. The request carries the amount,
 * invoice id, final-capture flag and payer and descriptor text to send. The response carries the
 * resulting capture's id, status, amounts, protection, payee and timestamps. The class-level
 * attribute makes the serializer omit any reference-typed property left null, so unset request
 * fields are not sent.
 */
using Newtonsoft.Json;
using System;

namespace Zallevia.PayPal.Models
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class captureAuthorizationRequest
    {
        public Amount amount { get; set; }
        public string invoice_id { get; set; }
        /// <summary>
        /// A bool is never null, so final_capture is always written, as false when not set.
        /// </summary>
        public bool final_capture { get; set; }
        public string note_to_payer { get; set; }
        public string soft_descriptor { get; set; }
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class captureAuthorizationResponse
    {
        public string id { get; set; }
        public Amount amount { get; set; }
        public bool final_capture { get; set; }
        public Seller_Protection seller_protection { get; set; }
        public string disbursement_mode { get; set; }
        public Seller_Receivable_Breakdown seller_receivable_breakdown { get; set; }
        public string invoice_id { get; set; }
        public string status { get; set; }
        public Processor_Response processor_response { get; set; }
        public Payee payee { get; set; }
        /// <summary>
        /// Both timestamps are non-nullable, so a response that lacks them deserializes to
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime create_time { get; set; }
        public DateTime update_time { get; set; }
        public Link[] links { get; set; }
    }

    /// <summary>
    /// Fee breakdown of a capture; none of its fields are read.
    /// </summary>
    public class Seller_Receivable_Breakdown
    {
    }
}
