/*
 * Body of the save token action; it carries only a payment source.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class createTokenRequest
    {
        public Payment_Source payment_source { get; set; }
    }
}
