/*
 * Holds a single verification method string.
 */
namespace Zallevia.PayPal.Models
{
    public class Verification
    {
        public string method { get; set; }
    }
}
