/*
 * Payee given by email address and merchant id.
 */
namespace Zallevia.PayPal.Models
{
    public class Payee
    {
        public string email_address { get; set; }
        public string merchant_id { get; set; }
    }
}
