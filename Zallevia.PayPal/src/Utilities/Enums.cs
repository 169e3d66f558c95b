/*
 * Enum naming the two order intents, AUTHORIZE and CAPTURE.
 */
namespace Zallevia.PayPal.Utilities
{
    public class Enums
    {
        public enum intent
        {
            AUTHORIZE, CAPTURE
        }

    }
}
