/*
 * Payment results attached to an order. Authorization carries its status, amount, processor
 * response codes and timestamps, while Capture carries only an id. The four amount classes share
 * one shape: a currency code and a string value.
 */
using System;

namespace Zallevia.PayPal.Models
{
    public class Payments
    {
        /// <summary>
        /// Either array stays null when the JSON omits it.
        /// </summary>
        public Authorization[] authorizations { get; set; }
        public Capture[] captures { get; set; }
    }

    public class Authorization
    {
        public string status { get; set; }
        public string id { get; set; }
        public Amount1 amount { get; set; }
        public string invoice_id { get; set; }
        public Seller_Protection seller_protection { get; set; }
        public Processor_Response processor_response { get; set; }
        /// <summary>
        /// DateTime is not nullable, so a missing time in the JSON leaves default(DateTime) here
        /// instead of null.
        /// </summary>
        public DateTime expiration_time { get; set; }
        public Link[] links { get; set; }
        public DateTime create_time { get; set; }
        public DateTime update_time { get; set; }
    }

    public class Capture
    {
        public string id { get; set; }
    }

    public class Seller_Protection
    {
        public string status { get; set; }
    }

    /// <summary>
    /// AVS, CVV and response codes are kept as the strings received.
    /// </summary>
    public class Processor_Response
    {
        public string avs_code { get; set; }
        public string cvv_code { get; set; }
        public string response_code { get; set; }
    }

    public class Insurance
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Gross_Amount
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Paypal_Fee
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

    public class Net_Amount
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }
}
