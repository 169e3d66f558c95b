/*
 * Resource record with amounts, links, customer, payment source and an order id in its metadata.
 */
using System;

namespace Zallevia.PayPal.Models
{
    public class Resource
    {
        public string id { get; set; }
        public DateTime create_time { get; set; }
        public DateTime update_time { get; set; }
        public string state { get; set; }
        /// <summary>
        /// Amount1 has both total and currency and value fields, so one class can hold either
        /// amount shape; fields missing from the JSON stay null.
        /// </summary>
        public Amount1 amount { get; set; }
        public string parent_payment { get; set; }
        /// <summary>
        /// These DateTime fields fall back to default(DateTime) when absent, because they are not
        /// nullable.
        /// </summary>
        public DateTime valid_until { get; set; }
        public Link[] links { get; set; }
        public Customer customer { get; set; }
        public Payment_Source payment_source { get; set; }
        public Metadata metadata { get; set; }
    }

    public class Metadata
    {
        public string order_id { get; set; }
    }

    public class Amount1
    {
        public string total { get; set; }
        public string currency { get; set; }
        public string value { get; set; }
        public Details details { get; set; }
    }

    public class Details
    {
        public string subtotal { get; set; }
    }
}
