/*
 * Body of the confirm payment source action: application context plus payment source.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class confirmPaymentSourceRequest
    {
        public Application_Context application_context { get; set; }
        public Payment_Source payment_source { get; set; }
    }
}
