/*
 * Result of a refund, with status, amount and invoice details, plus a status_details reason when
 * one is given.
 */
using System;

namespace Zallevia.PayPal.Models
{

    public class refundCaptureResponse
    {
        public string id { get; set; }
        public string intent { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Missing times leave default(DateTime), because these properties are not nullable.
        /// </summary>
        public DateTime create_time { get; set; }
        public DateTime update_time { get; set; }
        public Link1[] links { get; set; }
        public Amount amount { get; set; }
        public string invoice_id { get; set; }
        public StatusDetails status_details { get; set; }
        public string custom_id { get; set; }
        public string note_to_payer { get; set; }
    }

    public class StatusDetails
    {
        public string reason { get; set; }
    }

}
