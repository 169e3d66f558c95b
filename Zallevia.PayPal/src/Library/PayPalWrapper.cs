/*
 * Holds the component name and the relative REST paths for the oauth2 token, client token, order,
 * authorization, capture and refund calls. These paths are joined to a client's base address.
 */
namespace Zallevia.PayPal.Library
{
    public class PayPalWrapper
    {
        #region "Environmental Variables"
        /// <summary>
        /// Static but not const, so unlike the paths below it can be reassigned at run time.
        /// </summary>
        public static string componentSpace = "PayPal REST API";
        public const string authenticationURL = "/v1/oauth2/token";
        public const string clientTokenURL = "/v1/identity/generate-token";
        public const string ordersURL = "/v2/checkout/orders";
        /// <summary>
        /// The brace placeholders in this and the following paths must be replaced with the real
        /// order, authorization or capture id before the path is used.
        /// </summary>
        public const string captureOrderURL = "/v2/checkout/orders/{id}/capture";
        public const string authorizeOrderURL = "/v2/checkout/orders/{id}/authorize";
        public const string captureAuthorizationURL = "/v2/payments/authorizations/{authorizationId}/capture";
        public const string voidAuthorizationURL = "/v2/payments/authorizations/{authorizationId}/void";
        public const string refundCaptureURL = "/v2/payments/captures/{captureId}/refund";
        public const string confirmPaymentSourceURL = "/v2/checkout/orders/{id}/confirm-payment-source";    //3/28/2023
        #endregion

    } // PayPalWrapper
}
