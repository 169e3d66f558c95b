/*
 * The amount is kept as text, such as "10.00", together with its currency code.
 */
namespace Zallevia.PayPal.Models
{
    public class Amount
    {
        public string currency_code { get; set; }
        public string value { get; set; }
    }

}
