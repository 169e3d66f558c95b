/*
 * List of a customer's saved payment tokens.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class savedTokenResponse
    {
        public Customer customer { get; set; }
        public Payment_Tokens[] payment_tokens { get; set; }
        public Link[] links { get; set; }
    }

    /// <summary>
    /// One saved token; this is also the type that the save token action returns as new_token.
    /// </summary>
    public class Payment_Tokens
    {
        public string id { get; set; }
        public Customer customer { get; set; }
        public Payment_Source payment_source { get; set; }
        public Link[] links { get; set; }
    }
}
