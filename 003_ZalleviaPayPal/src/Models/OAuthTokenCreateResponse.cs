namespace Zallevia.PayPal.Models
{
}
