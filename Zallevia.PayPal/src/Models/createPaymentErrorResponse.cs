/*
 * Shape of an error body: name, message and debug id, plus one Detail per reported issue with its
 * field, value, location and description.
 */
using Newtonsoft.Json;

namespace Zallevia.PayPal.Models
{
    public class createPaymentErrorResponse
    {
        public string name { get; set; }
        public Detail[] details { get; set; }
        public string message { get; set; }
        public string debug_id { get; set; }
        public Link[] links { get; set; }
    }

    public class Detail
    {
        public string issue { get; set; }
        public string field { get; set; }
        public string value { get; set; }
        public string description { get; set; }
        public string location { get; set; }
    }
}
