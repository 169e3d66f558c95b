/*
 * Connects the order-entry payment pipeline to the PayPal REST API. It authorizes, captures,
 * refunds and voids card payments, stores cards as vault tokens, and keeps saved-payment-method
 * records on persons and companies in step with the vault. SetupGatewayConnection, called at the
 * start of CapturePayment and AuthorizeCreditCard, reads the merchant values, fixes the base URL
 * of the cached RestClient and fetches the OAuth response that every later REST helper sends, so
 * it must run before those helpers. GetAuthorization routes to AuthorizeCreditCard, which picks a
 * shortcut, a stored-token charge, a refund or void, or a new order; ProcessResponse then writes
 * the reference numbers onto the payment entity and the base-class result fields. Each REST call
 * overwrites the shared responseRequest field, and LogObject writes masked request and response
 * bodies through the exception publisher when logging is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Configuration;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Framework.BusinessLogic.GenericEntity.Generated;
using Zallevia.Framework.BusinessLogic;
using System.Net;
using Zallevia.Integrations.Utilities;
using Zallevia.PayPal.Library;
using Zallevia.PayPal.Models;
using static Zallevia.PayPal.Models.EndpointResponse;
using Newtonsoft.Json;
using Zallevia.Applications.OrderEntry.Payments;
using RestSharp;
using static System.Net.WebRequestMethods;

namespace Zallevia.PayPal
{
    /// <summary>
    /// State such as the OAuth response, the cached client and the last request/response pair is
    /// held per instance, so values loaded by SetupGatewayConnection are shared by all later calls
    /// on the same object.
    /// </summary>
    public class PayPalElectronicPayment : ElectronicPaymentBase
    {
        /// <summary>
        ///  Keys of the merchant account attributes
        /// </summary>
        public enum Attributes
        {
            /// <summary>
            /// Enum names are turned into keys with ToString(), so each must match the upper-cased
            /// Attribute text that getAndSetMerchantAttributes stores; USERNAME is sent as the
            /// client id and PASSWORD as the client secret when the token is requested.
            /// </summary>
            USERNAME,
            PASSWORD,
            MERCHANTID,
            GATEWAYLOCATION,
            REFCODEPREFIX,
            USESUBSCRIPTION,
            DOBINLOOKUP,
            LOGLOCATION,
            ISLOGGING,
        }

        // Flag to toggle between live/test API connections
        public bool _isTest { get; set; }
        // Webhook event type sent when a payment token is created
        public static string tokenCreatedWebhook = "VAULT.PAYMENT-TOKEN.CREATED";
        // Flag to toggle logging
        public bool _isLogging { get; set; }
        // Flag to toggle subscription logic (not in use)
        private bool _UseSubscription { get; set; }
        // PayPal V2 token 
        public string token { get; set; }
        // PayPal authType pass or auth
        public Utilities.Enums.intent authType { get; set; } 
        // Returned valid/invalid credentials as a PayPal token
        public oAuthResponse oAuthResponse;

        // Response object and request object populated from RestSharpWrapper.MakeRestSharpCall
        private (RestSharp.RestRequest, RestSharp.RestResponse) responseRequest { get; set; }

        /// <summary>
        /// Statuses counted as success for captures and created orders; matching is exact and
        /// case-sensitive, and a null status never matches, so a response without a status is
        /// treated as failed.
        /// </summary>
        private List<string> successfulStatuses = new List<string> { "ACCEPT", "AUTHORIZED", "REVERSED", "VOIDED", "ACCEPTED", "COMPLETED", "PAYMENT" };
        /// <summary>
        /// Refund statuses that turn an HTTP-successful refund into an error; any other refund
        /// status, including one not listed anywhere, is treated as approved.
        /// </summary>
        private List<string> errorStatuses = new List<string> { "CANCELLED", "FAILED" };

        /// <summary>
        /// Credentials of the current application user, used for localized messages and to build
        /// the data action; yields null when none are set or when reading them throws, so callers
        /// must tolerate null.
        /// </summary>
        protected UserCredentials ZalleviaUserCredentials
        {
            get
            {
                try
                {
                    if (Application.UserCredentials == null)
                        return null;
                    else
                        return Application.UserCredentials;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Backing field for the lazily created data action; it stays null after a failed creation,
        /// so the next access tries again.
        /// </summary>
        private DataAction m_oDataaction = null;

        /// <summary>
        /// Data access object built on first use with the current user credentials and reused for
        /// every query in this class; returns null instead of throwing when construction fails.
        /// </summary>
        protected DataAction ZalleviaDataAction
        {
            get
            {
                try
                {
                    if (m_oDataaction == null)
                        m_oDataaction = new DataAction(this.ZalleviaUserCredentials);
                    return m_oDataaction;
                }
                catch
                {
                    return null;
                }
            }
        }

        #region RestSharp endpoints

        /// <summary>
        /// Relative paths joined to baseURL by the RestClient; brace placeholders are filled with
        /// string.Replace before each call, e.g. captureAuthorizationURL with id A1 becomes
        /// /v2/payments/authorizations/A1/capture.
        /// </summary>
        protected const string authenticationURL = "/v1/oauth2/token";
        protected const string clientTokenURL = "/v1/identity/generate-token";
        protected const string ordersURL = "/v2/checkout/orders";
        protected const string patchOrdersURL = "/v2/checkout/orders/{orderId}";
        protected const string captureOrderURL = "/v2/checkout/orders/{id}/capture";
        protected const string authorizeOrderURL = "/v2/checkout/orders/{id}/authorize";
        protected const string reauthorizeAuthenticationURL = "/v2/payments/authorizations/{authorizationId}/reauthorize";
        protected const string captureAuthorizationURL = "/v2/payments/authorizations/{authorizationId}/capture";
        protected const string voidAuthorizationURL = "/v2/payments/authorizations/{authorizationId}/void";
        protected const string refundCaptureURL = "/v2/payments/captures/{captureId}/refund";
        protected const string confirmPaymentSourceURL = "/v2/checkout/orders/{id}/confirm-payment-source";
        protected const string getTokensURL = "/v3/vault/payment-tokens";
        protected const string deleteTokenURL = "/v3/vault/payment-tokens/{tokenId}";
        #endregion

        #region Error Code Constants

        /// <summary>
        /// Compared with the error name of a failed capture to decide whether CapturePayment
        /// reauthorizes and retries once.
        /// </summary>
        protected const string expiredAuthorizationError = "AUTHORIZATION_EXPIRED";

        #endregion

        #region Other Constants

        /// <summary>
        /// Sent as store_in_vault on the card attributes of non-status-6 orders built by
        /// FillPersonOrCompanyBillingInformation.
        /// </summary>
        protected const string storeInVaultOnSuccess = "ON_SUCCESS";

        #endregion

        /// <summary>
        /// Set from the GATEWAYLOCATION merchant value in SetupGatewayConnection; it is read only
        /// when the client is first built.
        /// </summary>
        protected virtual string baseURL { get; set; }

        // Cached REST client
        private RestClient m_paypalConnection { get; set; }

        // Creates a new RestClient with its own cookie container when none exists yet
        protected virtual RestClient payPalConnection
        {
            get
            {
                if (m_paypalConnection == null)
                {
                    // The client keeps the URL it was created with, so baseURL must be set before
                    // the first read; later baseURL changes have no effect on an existing client
                    // unless the setter replaces it.
                    m_paypalConnection = new RestClient(this.baseURL)
                    {
                        CookieContainer = new System.Net.CookieContainer()
                    };
                }

                return m_paypalConnection;
            }
            // Replaces the cached client; the getter then returns the supplied instance unchanged
            // instead of building one.
            set => m_paypalConnection = value;
        }

        /// <summary>
        /// Identifies this component by the wrapper library's component name.
        /// </summary>
        public override string ComponentInfo => Library.PayPalWrapper.componentSpace;

        /// <summary>
        /// No voice override code applies to this gateway.
        /// </summary>
        public override string VoiceOverrideCode => string.Empty;

        #region Methods related to Business Rules

        /// <summary>
        /// Captures an earlier authorization. It sets up the gateway, rejects a missing reference
        /// and tender types other than VISA, Amex, Other and Check, then reads the newest
        /// authorization row whose processor reference matches. That row's ReferenceNumber becomes
        /// the authorization id in the capture URL and its order id the invoice id. Only VISA and
        /// Amex reach the gateway; for Other and Check the switch does nothing and Success is
        /// returned. sAuthCode and sResultRefNum receive the capture id on approval.
        /// </summary>
        public override ElectronicPaymentResults CapturePayment(ElectronicPaymentCaptureParams oCapParams, ref string sAuthCode, ref string sResultRefNum)
        {
            // Success remains the result whenever no branch below replaces it.
            ElectronicPaymentResults retVal = ElectronicPaymentResults.Success;
            string errorMessage = string.Empty;

            // Loads the base URL, credentials and the OAuth response that the capture calls send.
            SetupGatewayConnection();

            // Checked before any lookup because the reference is the only key to the original
            // authorization; a missing one throws instead of returning a result.
            if (string.IsNullOrEmpty(oCapParams.OriginalReferenceNumber))
            {
                throw new Exception("Missing transaction reference number.");
            }

            // Tender types outside this set end with Failed and a user message without touching
            // the database or the gateway.
            if (!oCapParams.TenderType.Equals(TenderTypes.VISA) && !oCapParams.TenderType.Equals(TenderTypes.Amex) && !oCapParams.TenderType.Equals(TenderTypes.Other) && !oCapParams.TenderType.Equals(TenderTypes.Check))
            {
                SetMessage(MessageTypes.Error, CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.CapturePayment.InvalidTenderType", "Invalid Tender Type for Capture.  Please contact your administrator.", ZalleviaUserCredentials));
                retVal = ElectronicPaymentResults.Failed;
            }
            else
            {
                string originalReferenceNumber = oCapParams.OriginalReferenceNumber;

                long orderId;
                long paymentId;

                // Newest matching row first (ORDER BY pa.ID DESC), joined to payment detail,
                // payments, currency and card types; single quotes in the reference are doubled so
                // the value stays inside the SQL literal. Only ReferenceNumber, OrderID and
                // PaymentID are read below.
                DataTable dtOriginalSalesOrder = ZalleviaDataAction.GetDataTable(@"SELECT
                                pa.ReferenceNumber,
                                p.PaymentType, 
                                pt.CreditCardTypeID,
                                cct.Name [CCName],
                                pa.PaymentID,
                                pd.OrderID,
	                            pd.OrderDetailID,                                
                                ct.TradingSymbol,
                                (SELECT COUNT(*) FROM vwOrderDetail WHERE OrderID = pd.OrderID) [NumOrderLines]
                            FROM vwPaymentAuthorizations pa
                            JOIN vwPaymentDetail pd ON pd.PaymentID = pa.PaymentID
                            JOIN vwPayments p ON p.ID = pd.PaymentID
                            LEFT JOIN vwCurrencyTypes ct WITH(NOLOCK) ON ct.ID = p.CurrencyTypeID
                            LEFT JOIN vwPaymentTypes pt ON pt.ID = p.PaymentTypeID
                            LEFT JOIN vwCreditCardTypes cct ON cct.ID = pt.CreditCardTypeID
                            WHERE pa.ProcessorRefNumber = '" + oCapParams.OriginalReferenceNumber.Replace("'", "''") + "' ORDER BY pa.ID DESC");

                if (dtOriginalSalesOrder != null && dtOriginalSalesOrder.Rows.Count > 0)
                {
                    // From here on the authorization id in the URL is the stored ReferenceNumber
                    // of the newest row, not the value the caller passed.
                    originalReferenceNumber = Methods.SafeString(dtOriginalSalesOrder.Rows[0]["ReferenceNumber"]);
                    orderId = Methods.SafeLong(dtOriginalSalesOrder.Rows[0]["OrderID"]);
                    paymentId = Methods.SafeLong(dtOriginalSalesOrder.Rows[0]["PaymentID"]);

                    // invoice_id carries the order id as text; final_capture is sent as true on
                    // every capture made here, including the retry.
                    captureAuthorizationRequest capRequest = new captureAuthorizationRequest()
                    {
                        invoice_id = Methods.SafeString(orderId),
                        final_capture = true
                    };

                    // Capture authorized payments
                    switch (oCapParams.TenderType)
                    {
                        case TenderTypes.VISA:
                        case TenderTypes.Amex:

                            // First capture attempt; the request/response pair is kept in
                            // responseRequest and read by the branches below.
                            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                                (Method.POST,
                                payPalConnection,
                                captureAuthorizationURL.Replace("{authorizationId}", originalReferenceNumber),
                                capRequest,
                                null,
                                oAuthResponse
                                );

                            if (responseRequest.Item2.IsSuccessful)
                            {
                                retVal = ProcessCapturedAuthorization(responseRequest, ref sResultRefNum, ref sAuthCode, ref errorMessage);
                            }
                            else
                            {
                                // A failed capture body is read in PayPal's error shape; its name
                                // decides whether a reauthorization is attempted.
                                createPaymentErrorResponse error = JsonConvert.DeserializeObject<createPaymentErrorResponse>(responseRequest.Item2.Content);
                                LogObject("Capture Response", error);
                                // Authorization requires a repull if expired
                                if (error.name.Equals(expiredAuthorizationError))
                                {
                                    // Expired authorization: reauthorize with no body, then
                                    // capture once more with the same request object.
                                    responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                                    (Method.POST,
                                    payPalConnection,
                                    reauthorizeAuthenticationURL.Replace("{authorizationId}", originalReferenceNumber),
                                    null,
                                    null,
                                    oAuthResponse
                                    );

                                    // Only a successful reauthorization leads to the second
                                    // capture, whose outcome, success or not, is judged by
                                    // ProcessCapturedAuthorization from its body.
                                    if (responseRequest.Item2.IsSuccessful == true)
                                    {
                                        // Second attempt at capture
                                        responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                                                    (Method.POST,
                                                    payPalConnection,
                                                    captureAuthorizationURL.Replace("{authorizationId}", originalReferenceNumber),
                                                    capRequest,
                                                    null,
                                                    oAuthResponse
                                                    );
                                        retVal = ProcessCapturedAuthorization(responseRequest, ref sResultRefNum, ref sAuthCode, ref errorMessage);
                                    }
                                    else
                                    {
                                        // The reauthorization error body replaces the capture
                                        // error in the message.
                                        error = JsonConvert.DeserializeObject<createPaymentErrorResponse>(responseRequest.Item2.Content);
                                        LogObject("Reauthorization Response", error);
                                        retVal = processCaptureReauthorizationFailure(error, ref errorMessage);
                                    }

                                }
                                else
                                {
                                    // Any other capture error name is reported directly, with no
                                    // retry.
                                    retVal = processCaptureReauthorizationFailure(error, ref errorMessage);
                                }

                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // No authorization row matched the reference; the message key is shared with
                    // the tender-type message but the default text differs.
                    SetMessage(MessageTypes.Error, CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.CapturePayment.InvalidTenderType", "Empty Reference Number.", ZalleviaUserCredentials));
                    retVal = ElectronicPaymentResults.Failed;
                }

            }

            return retVal;
        }

        /// <summary>
        /// Turns a capture response body into a result, starting from Error. A status in
        /// successfulStatuses gives Approved, puts the capture id into sResultRefNum, m_iAuthCode
        /// and sAuthCode, with 'Not Provided' as auth code when the id is empty. Example: status
        /// COMPLETED and id X yield Approved with both ref parameters set to X. A body that parses
        /// to null yields a connection message; any other status is copied into errorMessage and
        /// shown to the user.
        /// </summary>
        public ElectronicPaymentResults ProcessCapturedAuthorization((RestRequest, RestResponse) responseRequest, ref string sResultRefNum, ref string sAuthCode, ref string errorMessage)
        {
            ElectronicPaymentResults retVal = ElectronicPaymentResults.Error;

            captureAuthorizationResponse response = JsonConvert.DeserializeObject<captureAuthorizationResponse>(responseRequest.Item2.Content);

            if (response != null)
            {
                LogObject("Capture Response", response);
                if (successfulStatuses.Contains(response.status))
                {
                    // The result reference takes response.id even when it is empty; only the auth
                    // code falls back to the placeholder.
                    sResultRefNum = response.id;
                    // Take capture ID found here
                    if (response.id?.Length > 0)
                        m_iAuthCode = response.id;
                    else
                        m_iAuthCode = "Not Provided";
                    sAuthCode = m_iAuthCode;
                    retVal = ElectronicPaymentResults.Approved;
                }
                else
                {
                    if (response.status != null)
                        errorMessage = response.status ?? "";
                    SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal: " + errorMessage, ZalleviaUserCredentials));
                }

            }
            else
            {
                SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "Error connecting to PayPal to perform capture.", ZalleviaUserCredentials));
            }

            return retVal;
        }

        /// <summary>
        /// Builds the text '(name) message detail' from a PayPal error; with no details the
        /// description is left off, with no message only '(' and the name remain. Example: name N,
        /// message M and first detail D give '(N) M D'. Always sets a processor-error message and
        /// returns Error, so callers use it as their final result.
        /// </summary>
        public ElectronicPaymentResults processCaptureReauthorizationFailure(createPaymentErrorResponse createPaymentErrorResponse, ref string errorMessage)
        {
            if (createPaymentErrorResponse.message != null)
                if (createPaymentErrorResponse.details != null && createPaymentErrorResponse.details.Length > 0)
                    errorMessage = "(" + createPaymentErrorResponse.name + ") " + createPaymentErrorResponse.message + " " + createPaymentErrorResponse.details[0].description;
                else
                    errorMessage = "(" + createPaymentErrorResponse.name + ") " + createPaymentErrorResponse.message;
            else
                errorMessage = "(" + createPaymentErrorResponse.name;
            SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal: " + errorMessage, ZalleviaUserCredentials));
            return ElectronicPaymentResults.Error;
        }

        /// <summary>
        /// Entry point for authorization, dispatched on tender type: VISA, Amex, Other and Check go
        /// to AuthorizeCreditCard; PurchasingCard, Cash and every other type return Failed with a
        /// localized message and make no gateway call.
        /// </summary>
        public override ElectronicPaymentResults GetAuthorization(ElectronicPaymentAuthorizationParams oAuthorizationParameters)
        {
            switch (oAuthorizationParameters.TenderType)
            {
                case TenderTypes.VISA:
                case TenderTypes.Amex:
                    return AuthorizeCreditCard(ref oAuthorizationParameters);

                case TenderTypes.PurchasingCard:
                    SetMessage(MessageTypes.Error, CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.GetAuthorization.InvalidTenderType", "Tender Type of 'PurchasingCard' is not implemented at this time.  Please contact your administrator.", ZalleviaUserCredentials));
                    return ElectronicPaymentResults.Failed;
                // Other and Check share the card path but skip card validation and send no payment
                // source when a new order is created.
                case TenderTypes.Other:
                case TenderTypes.Check:
                    return AuthorizeCreditCard(ref oAuthorizationParameters);
                case TenderTypes.Cash:
                    SetMessage(MessageTypes.Error, CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.GetAuthorization.InvalidTenderType", "Tender Type of 'CASH' is not implemented at this time.  Please contact your administrator.", ZalleviaUserCredentials));
                    return ElectronicPaymentResults.Failed;
                default:
                    SetMessage(MessageTypes.Error, CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.GetAuthorization.InvalidTenderType", "Invalid Tender Type.  Please contact your administrator.", ZalleviaUserCredentials));
                    return ElectronicPaymentResults.Failed;
            }
        }

        /// <summary>
        /// Chooses, in order, between a zero-amount status-6 approval, a payment whose Comments
        /// read 'CSHPP', a charge on a stored token, a refund or void for a negative amount, and a
        /// new PayPal order with card data. The order of checks matters: both shortcuts run before
        /// validation, and the reference-transaction test depends on ccNum, which only
        /// ValidateCreditCardData fills, and only for VISA and Amex. Results go to the base-class
        /// reference and auth-code fields and onto the payment entity; user messages go through
        /// SetMessage.
        /// </summary>
        private ElectronicPaymentResults AuthorizeCreditCard(ref ElectronicPaymentAuthorizationParams oAuthorizationParameters)
        {
            // The base-class payment is cast to the concrete entity so its sub-types, status and
            // extra values can be read below.
            PaymentsEntity payment = (PaymentsEntity)oAuthorizationParameters.Payment;
            string errorMessage = string.Empty;
            ElectronicPaymentResults retVal = ElectronicPaymentResults.Success;
            // Filled through ref by ValidateCreditCardData; stays empty for Other and Check, so
            // IsReferenceTransaction is false for them.
            string ccNum = string.Empty;
            // Stays -1 for status-6 payments, which have no payment line to read an order from.
            long orderId = -1;
            SetupGatewayConnection();

            if (oAuthorizationParameters.AmountToAuthorize == 0 && payment.PaymentStatusID == 6)
            {
                // In this case, we do not need to call the payment gateway, but we must
                // return successfully, so the order code can continue to finish the
                // processing of this zero cost order.
                return ElectronicPaymentResults.Approved;
            }

            // Payments in any other status need at least one payment line; the first line's
            // OrderID is taken as the order.
            if (!(payment.PaymentStatusID == 6))
            {
                orderId = Methods.SafeLong(payment.SubTypes["PaymentLines"][0].GetValue("OrderID"));
            }

            // Approved straight from values already on the entity: the reference transaction
            // number, the refund payee name and the stored auth code are copied to the result
            // fields without contacting PayPal. Negative amounts are excluded here and reach the
            // refund path instead.
            if (payment.Comments.Equals("CSHPP") && oAuthorizationParameters.AmountToAuthorize >= 0)
            {
                m_sReferenceNumber = Methods.SafeString(payment.GetValue("ReferenceTransactionNumber"));
                m_sZalleviaReferenceNumber = payment.RefundPayeeName;
                m_iAuthCode = payment.CCAuthCode;

                return ElectronicPaymentResults.Approved;
            }

            // Validate only credit card payments

            switch (oAuthorizationParameters.TenderType)
            {
                case TenderTypes.VISA:
                case TenderTypes.Amex:
                    // A validation failure only blocks the payment when the card number is not the
                    // reference marker; a stored-token payment passes even when validation reports
                    // false.
                    if ((!ValidateCreditCardData(payment, CreditCardValidationTypes.DuplicateOrders, ref ccNum) && !IsReferenceTransaction(ccNum)))
                        return ElectronicPaymentResults.ValidationFailed;
                    break;
                default:
                    break;
            }

            // A non-status-6 payment without payment lines throws here instead of returning a
            // result.
            if (payment.SubTypes["PaymentLines"].Count < 1 & !(payment.PaymentStatusID == 6))
                throw new Exception(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.GetAuthorization.InvalidPaymentObject", "An invalid Payment Object was passed.", ZalleviaUserCredentials));

            // Use Reference Transactions if allowed
            if (IsReferenceTransaction(ccNum) && oAuthorizationParameters.AmountToAuthorize >= 0)
            {
                // Reference-marker path: a positive amount charges the stored token, while zero is
                // approved at once because the void is handled on the form.
                if (oAuthorizationParameters.AmountToAuthorize > 0)

                {

                    // The stored token is charged only when PaymentAmount is zero; any other
                    // amount ends in the 'Unable to reauthorize' error below.
                    if (payment.PaymentAmount == 0)
                    {
                        // Stored Payment Reference Number needed to perform unscheduled reauthorization
                        var storedPaymentReferenceNumber = Methods.SafeString(payment.GetValue("ReferenceTransactionNumber"));
                        // The vault id from ReferenceTransactionNumber is required; an empty value
                        // ends with an error that shows the empty reference.
                        if (!string.IsNullOrEmpty(storedPaymentReferenceNumber))
                        {
                            // Used as invoice and reference id, e.g. the first line's order id, or
                            // 'ZDA-' plus the record id for status 6.
                            string ClientReferenceCode = GetClientReferenceCode(payment);
                            // The currency entity supplies the TradingSymbol sent as
                            // currency_code.
                            ZalleviaGenericEntityBase currencyTypeGE = Application.GetEntityObject("Currency Types", payment.CurrencyTypeID);
                            createPaymentRequest cpr = new createPaymentRequest();
                            /**
                            * Create the payment object for a stored payment token
                             */
                            cpr.purchase_units = new List<Purchase_Units>();
                            // The card is identified only by vault_id, so no number, expiry or CVV
                            // is sent on this path.
                            cpr.payment_source = new Payment_Source
                            {
                                card = new Card
                                {
                                    vault_id = storedPaymentReferenceNumber
                                }
                            };
                            // Math.Abs leaves the value unchanged here because the amount was
                            // already checked to be positive.
                            var purchaseUnit = new Purchase_Units
                            {
                                invoice_id = ClientReferenceCode,
                                reference_id = ClientReferenceCode,
                                amount = new Amount
                                {
                                    currency_code = Methods.SafeString(currencyTypeGE.GetValue("TradingSymbol")),
                                    value = Methods.SafeString(Math.Abs(oAuthorizationParameters.AmountToAuthorize))
                                }
                            };
                            // Reauthorize transaction : V2
                            if (oAuthorizationParameters.AuthorizationType.Equals(AuthorizationTypes.AuthCapture))
                            {
                                // AuthCapture asks for an immediate capture; every other
                                // authorization type asks only for an authorization.
                                cpr.intent = Utilities.Enums.intent.CAPTURE.ToString();
                            }
                            else
                            {
                                cpr.intent = Utilities.Enums.intent.AUTHORIZE.ToString();
                            }
                            cpr.purchase_units.Add(purchaseUnit);
                            try
                            {
                                LogObject("SPM Request", cpr);
                                // Submit to endpoint
                                responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                                    (Method.POST,
                                    payPalConnection,
                                    ordersURL,
                                    cpr,
                                    null,
                                    oAuthResponse
                                    );

                                // On success the vault id is passed as OriginalReference, so the
                                // token stays the payment's reference instead of the new capture
                                // or authorization id.
                                if (responseRequest.Item2.IsSuccessful)
                                {
                                    // Set response content
                                    createPaymentResponse response = JsonConvert.DeserializeObject<createPaymentResponse>(responseRequest.Item2.Content);
                                    LogObject("SPM Response", response);
                                    return ProcessResponse(response, ref oAuthorizationParameters, payment, storedPaymentReferenceNumber);
                                }
                                else
                                {
                                    // Set error response
                                    createPaymentErrorResponse CreatePaymentResponseError = JsonConvert.DeserializeObject<createPaymentErrorResponse>(responseRequest.Item2.Content);
                                    LogObject("SPM Response", CreatePaymentResponseError);
                                    // Same message shape as processCaptureReauthorizationFailure,
                                    // with the 'PayPal Rest:' prefix.
                                    if (CreatePaymentResponseError.message != null)
                                        if (CreatePaymentResponseError.details != null && CreatePaymentResponseError.details.Length > 0)
                                            errorMessage = "(" + CreatePaymentResponseError.name + ") " + CreatePaymentResponseError.message + " " + CreatePaymentResponseError.details[0].description;
                                        else
                                            errorMessage = "(" + CreatePaymentResponseError.name + ") " + CreatePaymentResponseError.message;
                                    else
                                        errorMessage = "(" + CreatePaymentResponseError.name;
                                    SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + errorMessage, ZalleviaUserCredentials));
                                    retVal = ElectronicPaymentResults.Error;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from the call or from deserialization are published
                                // with their message and reported as Error.
                                ExceptionManager.Publish(new Exception("Error Message: " + ex.Message + "."));
                                SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + ex.Message, ZalleviaUserCredentials));
                                retVal = ElectronicPaymentResults.Error;
                            }
                        }
                        else
                        {
                            //SPM Reference missing
                            SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: Invalid ReferenceTransactionNumber: " + storedPaymentReferenceNumber, ZalleviaUserCredentials));
                            retVal = ElectronicPaymentResults.Error;
                        }
                    }
                    else
                    {
                        // Reached when a reference-marker payment already has a non-zero
                        // PaymentAmount.
                        SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: Unable to reauthorize. Please create a new order with new products or cancel the order and reprocess.", ZalleviaUserCredentials));
                        retVal = ElectronicPaymentResults.Error;
                    }
                    // Result of the stored-token branch whenever ProcessResponse did not already
                    // return.
                    return retVal;
                }
                else
                {
                    //This is a void transaction
                    //Transaction is handled on the form.
                    return ElectronicPaymentResults.Approved;
                }
            }
            else
            {
                // A zero amount is only valid for status-6 payments; any other payment fails here
                // before any gateway call.
                if (oAuthorizationParameters.AmountToAuthorize == 0 && !(payment.PaymentStatusID == 6))
                {
                    SetMessage(MessageTypes.Error, CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.GetAuthorization.InvalidPaymentAmount", "Invalid payment amount.", ZalleviaUserCredentials));
                    return ElectronicPaymentResults.Failed;
                }

                // A negative amount sends money back to the card, either by refunding a capture or
                // by voiding an authorization.
                if (oAuthorizationParameters.AmountToAuthorize < 0)
                {
                    //Credit back to the account
                    oAuthorizationParameters.IsCredit = true;


                    // The current order's OriginalOrderID and the payment's OriginalPaymentID
                    // point at the transaction being reversed.
                    ZalleviaGenericEntityBase orderGE = Application.GetEntityObject("Orders", orderId);
                    long originalOrderId = Methods.SafeLong(orderGE.GetValue("OriginalOrderID"));
                    long originalPaymentId = Methods.SafeLong(payment.GetValue("OriginalPaymentID"));

                    // A reference supplied by the caller wins; the database is only searched when
                    // it is empty.
                    string originalRefNum = oAuthorizationParameters.OriginalProcessorRefNumber;
                    String AuthorizationType = string.Empty;
                    // The original order is looked up before the original payment; either query
                    // returns the authorization row with the highest Sequence.
                    if ((originalOrderId > 0 || originalPaymentId > 0) && string.IsNullOrEmpty(oAuthorizationParameters.OriginalProcessorRefNumber))
                    {
                        string sql;

                        if (originalOrderId > 0)
                            sql = "SELECT TOP 1 pa.ProcessorRefNumber, " +
                                "pa.ReferenceNumber, " +
                                "pa.AuthorizationType, " +
                                "pa.Amount, " +
                                "pa.PaymentID " +
                                " FROM " + Application.GetEntityBaseDatabase("PaymentAuthorizations") + ".dbo." + Application.GetEntityBaseView("PaymentAuthorizations") + " pa " +
                                " INNER JOIN " + Application.GetEntityBaseDatabase("PaymentLines") + ".dbo." + Application.GetEntityBaseView("PaymentLines") + " pl ON pl.PaymentID = pa.PaymentID " +
                                 " INNER JOIN " + Application.GetEntityBaseDatabase("Orders") + ".dbo." + Application.GetEntityBaseView("Orders") + " om ON om.ID = pl.OrderID " +
                                 " WHERE om.ID = " + Methods.SafeString(originalOrderId) + " ORDER BY pa.Sequence DESC";
                        else
                            sql = "SELECT TOP 1 pa.ProcessorRefNumber, " +
                                "pa.ReferenceNumber, " +
                                "pa.AuthorizationType, " +
                                "pa.Amount, " +
                                "pa.PaymentID " +
                                " FROM " + Application.GetEntityBaseDatabase("PaymentAuthorizations") + ".dbo." + Application.GetEntityBaseView("PaymentAuthorizations") + " pa " +
                                " WHERE pa.PaymentID = " + Methods.SafeString(originalPaymentId) + " ORDER BY pa.Sequence DESC";


                        // NoCache requests the rows without the data layer's cache.
                        DataTable dtPaymentAuthorizations = ZalleviaDataAction.GetDataTable(sql, IZalleviaDataAction.DSLCacheSetting.NoCache);

                        // With no rows, AuthorizationType stays empty and originalRefNum keeps its
                        // passed value, which leads to the void branch below.
                        if (dtPaymentAuthorizations != null && dtPaymentAuthorizations.Rows.Count > 0)
                        {
                            // The row's type decides refund versus void; its processor reference
                            // is the PayPal id placed in the URL in either case.
                            AuthorizationType = Methods.SafeString(dtPaymentAuthorizations.Rows[0]["AuthorizationType"]);
                            originalRefNum = Methods.SafeString(dtPaymentAuthorizations.Rows[0]["ProcessorRefNumber"]);
                            if (AuthorizationType.Equals("Capture"))
                            {
                                originalRefNum = Methods.SafeString(dtPaymentAuthorizations.Rows[0]["ProcessorRefNumber"]);
                            }
                            else
                            {
                                originalRefNum = Methods.SafeString(dtPaymentAuthorizations.Rows[0]["ProcessorRefNumber"]);
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(originalRefNum))
                    {
                        // The caller named the original transaction: its own row tells a capture (refunded) from an authorization (voided).
                        AuthorizationType = Methods.SafeString(ZalleviaDataAction.ExecuteScalarParametrized("SELECT TOP 1 pa.AuthorizationType FROM " + Application.GetEntityBaseDatabase("PaymentAuthorizations") + ".dbo." + Application.GetEntityBaseView("PaymentAuthorizations") + " pa " +
                            " WHERE pa.ProcessorRefNumber = @ProcessorRefNumber ORDER BY pa.Sequence DESC", CommandType.Text, ZalleviaDataAction.GetDataParameter("@ProcessorRefNumber", SqlDbType.NVarChar, originalRefNum)));
                    }

                    // The refund body is built for both branches but only sent when refunding a
                    // capture.
                    ZalleviaGenericEntityBase currencyTypeGE = Application.GetEntityObject("Currency Types", payment.CurrencyTypeID);
                    // The amount is made positive, e.g. -25 becomes 25 in the refund body.
                    string paymentAmount = Methods.SafeString(Math.Abs(oAuthorizationParameters.AmountToAuthorize));
                    string currencyTradeType = Methods.SafeString(currencyTypeGE.GetValue("TradingSymbol"));
                    // invoice_id is the current order's id as text.
                    refundCaptureRequest refund = new refundCaptureRequest
                    {
                        invoice_id = Methods.SafeString(orderId),
                        amount = new Amount
                        {
                            value = paymentAmount,
                            currency_code = currencyTradeType
                        }
                    };
                    try
                    {
                        string errorResponse = string.Empty;

                        LogObject("Refund Request", refund);

                        // Exact, case-sensitive match on 'Capture'; any other value, including
                        // empty, voids the authorization instead.
                        if (AuthorizationType.Equals("Capture"))
                        {
                            // Refund captured payments
                            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                                (Method.POST,
                                payPalConnection,
                                refundCaptureURL.Replace("{captureId}", originalRefNum),
                                refund,
                                null,
                                oAuthResponse
                                );

                            // The body is parsed before the success check so that an error reason
                            // can be read from it too.
                            refundCaptureResponse response = JsonConvert.DeserializeObject<refundCaptureResponse>(responseRequest.Item2.Content);

                            LogObject("SPM Response", response);
                            if (responseRequest.Item2.IsSuccessful)
                            {
                                // An HTTP success can still carry CANCELLED or FAILED; those are
                                // reported with the status and, when present, its reason.
                                if (errorStatuses.Contains(response.status))
                                {
                                    if (response.status_details != null)
                                        errorResponse = response.status + ": " + response.status_details.reason;
                                    SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + errorResponse, ZalleviaUserCredentials));
                                    retVal = ElectronicPaymentResults.Error;
                                }
                                else
                                {
                                    // The refund id becomes the reference number and the auth
                                    // code, with 'Not Provided' as code when the id is empty.
                                    m_sReferenceNumber = response.id;
                                    // Set authorization code to the refund ID found here
                                    if (!string.IsNullOrEmpty(response.id))
                                        m_iAuthCode = response.id;
                                    else
                                        m_iAuthCode = "Not Provided";
                                    retVal = ElectronicPaymentResults.Approved;
                                }
                            }
                            else
                            {
                                // On HTTP failure the reason comes from status_details when the
                                // body has one; otherwise only the prefix is shown.
                                if (response?.status_details != null)
                                    errorResponse = response?.status_details.reason ?? "";
                                SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + errorResponse, ZalleviaUserCredentials));
                                retVal = ElectronicPaymentResults.Error;
                            }
                        }
                        else
                        {

                            // Sent without a request body; only the id in the path names the
                            // authorization.
                            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                                (Method.POST,
                                payPalConnection,
                                voidAuthorizationURL.Replace("{authorizationId}", originalRefNum),
                                null,
                                null,
                                oAuthResponse
                                );


                            if (responseRequest.Item2.IsSuccessful)
                            {

                                // A void yields no new id, so the original authorization id is
                                // kept as reference and auth code.
                                m_sReferenceNumber = originalRefNum;
                                // Set authorization code to the voided authorization ID
                                if (!string.IsNullOrEmpty(originalRefNum))
                                    m_iAuthCode = originalRefNum;
                                else
                                    m_iAuthCode = "Not Provided";
                                retVal = ElectronicPaymentResults.Approved;

                            }
                            else
                            {
                                errorResponse = "There was an error voiding authroization id " + errorResponse;
                                SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + errorResponse, ZalleviaUserCredentials));
                                retVal = ElectronicPaymentResults.Error;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions in the refund or void path are reported to the user but not
                        // published.
                        SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + ex.Message, ZalleviaUserCredentials));
                        retVal = ElectronicPaymentResults.Error;
                    }
                    return retVal;
                }
                else
                {

                    // New-order path, reached by positive amounts and by zero amounts on status-6
                    // payments.
                    string ClientReferenceCode = GetClientReferenceCode(payment);
                    ZalleviaGenericEntityBase currencyTypeGE = Application.GetEntityObject("Currency Types", payment.CurrencyTypeID);
                    createPaymentRequest cpr = new createPaymentRequest();

                    /**
                    * Create the payment object for the card
                     */
                    cpr.purchase_units = new List<Purchase_Units>();
                    // Get amount from transaction
                    var purchaseUnit = new Purchase_Units
                    {
                        invoice_id = ClientReferenceCode,
                        reference_id = ClientReferenceCode,
                        amount = new Amount
                        {
                            currency_code = Methods.SafeString(currencyTypeGE.GetValue("TradingSymbol")),
                            value = Methods.SafeString(Math.Abs(oAuthorizationParameters.AmountToAuthorize))

                        }
                    };
                    // Reauthorize transaction : V2
                    if (oAuthorizationParameters.AuthorizationType.Equals(AuthorizationTypes.AuthCapture))
                    {
                        cpr.intent = Utilities.Enums.intent.CAPTURE.ToString();
                    }
                    else
                    {
                        cpr.intent = Utilities.Enums.intent.AUTHORIZE.ToString();
                    }

                    // Every order built here is marked as a customer-initiated, unscheduled stored
                    // payment.
                    cpr.application_context = new Application_Context
                    {
                        stored_payment_source = new StoredPaymentSource
                        {
                            payment_initiator = "CUSTOMER",
                            payment_type = "UNSCHEDULED"
                        }
                    };

                    cpr.purchase_units.Add(purchaseUnit);

                    switch (oAuthorizationParameters.TenderType)
                    {
                        case TenderTypes.VISA:
                        case TenderTypes.Amex:
                            // Card data is validated again here, and ccNum receives the number
                            // that goes into payment_source.
                            if ((!ValidateCreditCardData(payment, CreditCardValidationTypes.DuplicateOrders, ref ccNum) && !IsReferenceTransaction(ccNum)))
                                return ElectronicPaymentResults.ValidationFailed;

                            // Status 6 only stores the card: a vault token is created and no order
                            // is placed. When token creation returns null, execution continues and
                            // a normal order with the card details is sent.
                            if (payment.PaymentStatusID == 6)
                            {
                                createTokenRequest tokenRequest = new Models.createTokenRequest();
                                // Same card block as for orders, including the billing address
                                // and, for status 6, the customer on the payment source.
                                tokenRequest.payment_source = populateCardInformation(ccNum, payment, oAuthorizationParameters);
                                Payment_Tokens createdToken = CreatePaymentToken(tokenRequest);
                                if (createdToken != null)
                                {
                                    retVal = ElectronicPaymentResults.Approved;
                                    // Update the submitting Payments recordId with the new paypal VaultToken. 
                                    var referenceNumber = createdToken.id;

                                    // The token id becomes both reference fields, the auth code
                                    // and the payment's ReferenceTransactionNumber, so later
                                    // charges can send it as vault_id.
                                    m_sZalleviaReferenceNumber = referenceNumber;
                                    m_sReferenceNumber = referenceNumber;

                                    m_iAuthCode = referenceNumber;

                                    payment.SetValue("ReferenceTransactionNumber", referenceNumber);

                                    //Payment Expiration date is about a year; 
                                    //Validity of reference transaction will be "SHORT".
                                    //Temporarily set the validity to 1 year.  
                                    if (oAuthorizationParameters.TenderType.Equals(TenderTypes.VISA) || oAuthorizationParameters.TenderType.Equals(TenderTypes.Amex))
                                    {
                                        // The reference expiry is set to the card's expiry date.
                                        payment.SetValue("ReferenceExpiration", payment.CCExpireDate.Date);
                                    }
                                    else
                                    {
                                        payment.SetValue("ReferenceExpiration", DateTime.Now.AddYears(1).Date);
                                    }
                                    return retVal;
                                }
                            }
                            // VISA and Amex orders carry the full card; Other and Check orders are
                            // sent with no payment source.
                            cpr.payment_source = populateCardInformation(ccNum, payment, oAuthorizationParameters);
                            break;
                        case TenderTypes.Other:
                        case TenderTypes.Check:
                            break;
                        default:
                            break;
                    }

                    //make call
                    try
                    {
                        // Logged with card number and security code masked.
                        LogObject("Payment Request", cpr);
                        responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
                        (Method.POST,
                        payPalConnection,
                        ordersURL,
                        cpr,
                        null,
                     oAuthResponse
                     );

                        if (responseRequest.Item2.IsSuccessful)
                        {
                            createPaymentResponse response = JsonConvert.DeserializeObject<createPaymentResponse>(responseRequest.Item2.Content);
                            LogObject("Payment Response", response);

                            // No OriginalReference is passed, so the reference comes from the
                            // capture or authorization id, or from the vault id when PayPal
                            // returns one.
                            retVal = ProcessResponse(response, ref oAuthorizationParameters, payment);
                        }
                        else
                        {
                            // Error response
                            createPaymentErrorResponse responseError = JsonConvert.DeserializeObject<createPaymentErrorResponse>(responseRequest.Item2.Content);
                            LogObject("Payment Response Error", responseError);

                            // Note: Always seems to return a single error. https://developer.paypal.com/api/rest/responses/#link-unprocessableentity
                            errorMessage = string.Empty;
                            // The message joins name and message, then the first detail's issue,
                            // field and value; a missing part leaves only that segment out.
                            if (responseError?.message != null)
                                errorMessage = responseError?.name + ": " + responseError?.message + ".";
                            // Note: Details appear to show more about the specific error.
                            if (responseError?.details != null && responseError?.details.Length > 0)
                            {
                                errorMessage += " " + responseError.details[0].issue + " - Field: " + responseError.details[0].field + " | Value '" + responseError.details[0].value + "'";
                            }
                            SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + errorMessage, ZalleviaUserCredentials));
                            retVal = ElectronicPaymentResults.Error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Published twice: once as a short message and once as the original
                        // exception with its stack.
                        ExceptionManager.Publish(new Exception("Error Message: " + ex.Message + "."));
                        ExceptionManager.Publish(ex);
                        SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + ex.Message, ZalleviaUserCredentials));
                        retVal = ElectronicPaymentResults.Error;
                    }

                    return retVal;
                }
            }
        }


        /// <summary>
        /// Handles the response to a create order where the request is to authorize a payment
        /// </summary>
        /// <param name="response"></param>
        /// <param name="oAuthorizationParameters"></param>
        /// <param name="PaymentGE"></param>
        /// <param name="OriginalReference"></param>
        /// <returns></returns>
        private ElectronicPaymentResults ProcessResponse(createPaymentResponse response, ref ElectronicPaymentAuthorizationParams oAuthorizationParameters, PaymentsEntity PaymentGE, string OriginalReference = "")
        {
            string errorMessage = string.Empty;
            ElectronicPaymentResults retVal;

            // Approval needs a listed status plus either a status-6 zero-amount payment or one of
            // four tender types; AuthorizeCreditCard, the only caller, is reached just for those
            // tenders, so the status decides.
            if (response != null)
            {
                if (successfulStatuses.Contains(response.status)
                    && ((PaymentGE.PaymentStatusID == 6 && oAuthorizationParameters.AmountToAuthorize == 0)
                    || oAuthorizationParameters.TenderType.Equals(TenderTypes.VISA)
                    || oAuthorizationParameters.TenderType.Equals(TenderTypes.Amex)
                    || oAuthorizationParameters.TenderType.Equals(TenderTypes.Other)
                    || oAuthorizationParameters.TenderType.Equals(TenderTypes.Check)))
                {
                    retVal = ElectronicPaymentResults.Approved;
                    // Update the submitting Payments recordId with the new paypal VaultToken. 
                    var referenceNumber = string.Empty;
                    // Credits on a non-payment base type store 'Credit Approved' as reference text
                    // and keep the PayPal order id in the result fields; every other case takes
                    // the first purchase unit's capture id for AuthCapture, otherwise its
                    // authorization id.
                    if (oAuthorizationParameters.IsCredit && PaymentGE.GetBasePaymentType() != PaymentsEntity.BasePaymentTypes.Payment)
                    {
                        referenceNumber = "Credit Approved";
                        m_sZalleviaReferenceNumber = response.id;
                        m_sReferenceNumber = response.id;
                    }
                    else
                    {
                        if (oAuthorizationParameters.AuthorizationType.Equals(AuthorizationTypes.AuthCapture))
                        {
                            referenceNumber = response?.purchase_units[0]?.payments?.captures[0]?.id;
                        }
                        else
                        {
                            referenceNumber = response?.purchase_units[0]?.payments?.authorizations[0]?.id;
                        }
                        m_sZalleviaReferenceNumber = referenceNumber;
                        m_sReferenceNumber = referenceNumber;
                    }

                    // Precedence: OriginalReference beats the vault id, which beats the capture or
                    // authorization id. m_sReferenceNumber and ReferenceTransactionNumber take the
                    // winner, while the other reference field keeps the value set above. Example:
                    // capture id A, vault id V and no OriginalReference give reference V while the
                    // other field keeps A.
                    if (response?.payment_source?.card?.attributes?.vault?.id != null)
                    {
                        referenceNumber = response?.payment_source?.card?.attributes?.vault?.id;
                        m_sReferenceNumber = referenceNumber;
                    }
                    // Otherwise defer to OriginalReference if set
                    if (!string.IsNullOrEmpty(OriginalReference))
                    {
                        referenceNumber = OriginalReference;
                        m_sReferenceNumber = referenceNumber;
                    }
                    // Stored on the entity so a later charge can use it as a stored reference.
                    PaymentGE.SetValue("ReferenceTransactionNumber", referenceNumber);

                    //Payment Expiration date is about a year; 
                    //Validity of reference transaction will be "SHORT".
                    //Temporarily set the validity to 1 year.  
                    if (oAuthorizationParameters.TenderType.Equals(TenderTypes.VISA) || oAuthorizationParameters.TenderType.Equals(TenderTypes.Amex))
                    {

                        // VISA and Amex references expire with the card; other tenders get one
                        // year from today.
                        PaymentGE.SetValue("ReferenceExpiration", PaymentGE.CCExpireDate.Date);
                    }
                    else
                    {
                        PaymentGE.SetValue("ReferenceExpiration", DateTime.Now.AddYears(1).Date);
                    }

                    if (oAuthorizationParameters.TenderType.Equals(TenderTypes.VISA) || oAuthorizationParameters.TenderType.Equals(TenderTypes.Amex))
                    {
                        // The auth code is the final reference number for every tender type.
                        m_iAuthCode = referenceNumber;
                    }
                    else
                    {
                        m_iAuthCode = referenceNumber;
                    }
                }
                else
                {
                    // A status outside the list ends as Error with a processor-error message.
                    SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "PayPal Rest: " + errorMessage, ZalleviaUserCredentials));
                    retVal = ElectronicPaymentResults.Error;
                }
            }
            else
            {
                SetMessage(MessageTypes.ProcessorError, CultureUtility.GetCultureLocal("ElectronicPaymentVerisign.ElectronicPaymentVerisign.GetAuthorization.NoSecurityNumber", "Error connecting to PayPal Rest to perform authorization.", ZalleviaUserCredentials));
                retVal = ElectronicPaymentResults.Error;
            }

            return retVal;
        }


        /// <summary>
        /// Populates Payment_Source data 
        /// </summary>
        /// <param name="ccNum"></param>
        /// <param name="PaymentGE"></param>
        /// <param name="oAuthorizationParameters"></param>
        /// <returns></returns>
        public Payment_Source populateCardInformation(string ccNum, PaymentsEntity PaymentGE, ElectronicPaymentAuthorizationParams oAuthorizationParameters)
        {

            // Builds the card payment source: number, expiry formatted by GetFormattedDate,
            // billing address and customer from FillPersonOrCompanyBillingInformation, then the
            // expiry override and CVV rule below. A missing expiry or CVV throws, and the
            // exception leaves AuthorizeCreditCard because neither call site is inside a try.
            Payment_Source payment_source = new Payment_Source();
            // Card number and expiry[YYYY-MM] are required
            payment_source.card = new Card
            {
                number = ccNum,
                expiry = Utilities.Methods.GetFormattedDate(PaymentGE.GetValue("CCExpireDate")),
            };

            // Fills the billing address and customer; throws when no order data is found for the
            // payment.
            FillPersonOrCompanyBillingInformation(payment_source, PaymentGE);

            //Use the Credit Card Expiration from ProfilePaymentData if using NTS
            if (oAuthorizationParameters.UseReferenceTransactions && !string.IsNullOrEmpty(Methods.SafeString(PaymentGE.GetValue("ReferenceTransactionNumber"))))
            {
                // With reference transactions on and a stored reference, ReferenceExpiration
                // replaces the card expiry when it is a date; when it is not, the card's own
                // expiry must be a date or the call throws.
                if (!Utilities.Methods.IsDate(PaymentGE.GetValue("ReferenceExpiration")))
                {
                    if (!Utilities.Methods.IsDate(PaymentGE.GetValue("CCExpireDate")))
                        throw new Exception(CultureUtility.GetCultureLocal("Payments.ElectronicPaymentBase.ValidateCreditCardData.MissingInformation", "Missing information.  Invalid Expiration Date.", ZalleviaUserCredentials));
                }
                else
                {
                    payment_source.card.expiry = Utilities.Methods.GetFormattedDate(PaymentGE.GetValue("ReferenceExpiration"));
                }
            }


            //add CVV if required and amount is not 0
            if (oAuthorizationParameters.UseCVV2 && oAuthorizationParameters.AmountToAuthorize >= 0 && Convert.ToDecimal(oAuthorizationParameters.Payment.GetValue("CALC_Amount")) == decimal.Zero) // Not reference transaction
            {
                // CVV is required when UseCVV2 is set, the amount is not negative and CALC_Amount
                // is zero (Convert.ToDecimal turns null into zero), and any of these holds: ccNum
                // is a non-empty number, the account number is not the reference marker, or a
                // cross-reference account is set, is not the marker and no stored reference
                // exists.
                if ((!string.IsNullOrEmpty(ccNum) && Utilities.Methods.IsNumeric(ccNum)) || !IsReferenceTransaction(Methods.SafeString(PaymentGE.GetValue("CCAccountNumber"))) || (!string.IsNullOrEmpty(Methods.SafeString(PaymentGE.GetValue("_xRef_CCAccountNumber"))) && !IsReferenceTransaction(Methods.SafeString(PaymentGE.GetValue("_xRef_CCAccountNumber"))) && string.IsNullOrEmpty(Methods.SafeString(PaymentGE.GetValue("ReferenceTransactionNumber")))))
                {
                    // An empty security number throws instead of sending the card without one.
                    if (PaymentGE.CCSecurityNumber.Length > 0)
                        payment_source.card.security_code = Methods.SafeString(PaymentGE.CCSecurityNumber);
                    else
                    {
                        throw new Exception(CultureUtility.GetCultureLocal("Payments.ElectronicPaymentBase.ValidateCreditCardData.MissingInformation", "Missing information.  No CVV Provided.", ZalleviaUserCredentials));
                    }
                }
            }

            return payment_source;
        }

        #endregion Methods related to Business Rules

        #region Methods related to Configuration


        /// <summary>
        /// Service token validity not currently leveraged - https://developer.paypal.com/api/rest/authentication/
        /// Documentation: https://developer.paypal.com/api/rest/reference/
        /// Maintained compatibility with old (v1) endpoints that are pulling from AO Carts & Merchant Accounts.
        /// </summary>
        /// <returns></returns>
        public bool SetupGatewayConnection()
        {
            // Prepares the gateway: base URL and credentials from the merchant values, logging and
            // subscription flags, attribute validation, TLS settings and the OAuth token. Missing
            // attributes throw; token failures are published and reported only by returning false.
            string sMessage = string.Empty;
            bool retVal = true;
            // USERNAME is sent as the client id and PASSWORD as the client secret in the token
            // request below.
            string username = m_MerchantValues[Attributes.USERNAME.ToString()];
            string password = m_MerchantValues[Attributes.PASSWORD.ToString()];
            string BaseURL = m_MerchantValues[Attributes.GATEWAYLOCATION.ToString()];
            // Must be set before payPalConnection is first read, because the client keeps the URL
            // it was created with.
            baseURL = BaseURL;
            // Set isTest flag based on whether Merchant AP is using sandbox
            if (BaseURL.ToLower().Contains("sandbox"))
            {
                // A URL containing 'sandbox' in any letter case marks test mode; this method never
                // sets the flag back to false.
                _isTest = true;
            }

            string loggingValue;

            //Traps to verify that the keys are present.
            if (m_MerchantValues.TryGetValue(Attributes.ISLOGGING.ToString(), out loggingValue))
            {
                // Optional attribute; when absent, logging is off and LogObject writes nothing.
                _isLogging = Methods.SafeBool(loggingValue);
            }
            else
            {
                _isLogging = false;
            }

            //Traps to verify that the keys are present.
            if (m_MerchantValues.TryGetValue(Attributes.USESUBSCRIPTION.ToString(), out loggingValue))
            {
                // loggingValue is reused as the out variable for the subscription flag, which
                // defaults to false when absent.
                _UseSubscription = Methods.SafeBool(loggingValue);
            }
            else
            {
                _UseSubscription = false;
            }

            //Verify all merchant values are present
            if (!ValidateMerchantValues(ref sMessage))
            {
                // Thrown outside the try below, so missing attributes reach the caller as an
                // exception rather than as a false result.
                throw (new Exception(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.InitializeAuthorizeNetConfigurationString.CouldNotAuthorizePayment", "Could not valiidate PayPal credentials.", ZalleviaUserCredentials) + sMessage));
            }

            //Now initialize the gateway settings
            try
            {
                // TLS settings are applied before the token request opens the first connection.
                SetTLS();
                // Initialize oAuthResponse with valid credentials
                oAuthResponse = Library.RestSharpWrapper.GetToken
                    (Method.POST, // REST Method
                    payPalConnection, // REST client
                    authenticationURL, // https://developer.paypal.com/api/rest/authentication/
                    password, // client secret
                    username // app client id
                    );
                // A null token response becomes an exception so it follows the same
                // publish-and-return-false path as other failures.
                if (oAuthResponse == null)
                    throw (new Exception(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.InitializeAuthorizeNetConfigurationString.CouldNotAuthorizePayment", "Could not valiidate PayPal credentials.", ZalleviaUserCredentials) + sMessage));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                retVal = false;
            }


            return retVal;
        }

        /// <summary>
        /// Appends one localized line per missing USERNAME, PASSWORD or GATEWAYLOCATION key and
        /// returns true only when sMessage ends up empty, so a non-empty incoming message also
        /// yields false.
        /// </summary>
        protected virtual bool ValidateMerchantValues(ref string sMessage)
        {
            // Common suffix appended to every missing-attribute line.
            String MissingValue = CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.ValidateMerchantValues.AttributeMissing", "attribute missing from Merchant Account Attributes of the Merchant Account.", ZalleviaUserCredentials);

            if (!(m_MerchantValues.ContainsKey(Attributes.USERNAME.ToString())))
                sMessage = sMessage + String.Format(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.ValidateMerchantValues.Username", "Username {0}", ZalleviaUserCredentials), MissingValue);

            if (!(m_MerchantValues.ContainsKey(Attributes.PASSWORD.ToString())))
                sMessage = sMessage + String.Format(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.ValidateMerchantValues.Password", "Password {0}", ZalleviaUserCredentials), MissingValue);

            if (!(m_MerchantValues.ContainsKey(Attributes.GATEWAYLOCATION.ToString())))
                sMessage = sMessage + String.Format(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.ValidateMerchantValues.Username", "GatewayLocation {0}", ZalleviaUserCredentials), MissingValue);
            return String.IsNullOrEmpty(sMessage);
        }

        #endregion Methods related to Configuration

        #region Utilities

        /// <summary>
        ///  Gets the preferred address for a person, based on the person's
        ///  preferred billing/shipping address settings.
        /// </summary>
        /// <param name="oPersonsGE"></param>
        /// <param name="isBilling"></param>
        /// <returns></returns>
        public ZalleviaGenericEntityBase GetPreferredAddress(ref PersonsClass oPersonsGE, bool isBilling = true)
        {
            // Maps the preference text to an address id: 'Billing Address' to BillingAddressID,
            // 'Business Address' to AddressID, anything else, including empty, to HomeAddressID;
            // isBilling chooses whether the billing or the shipping preference is read.
            ZalleviaGenericEntityBase PreferredAddress;

            if (isBilling)
            {
                switch (oPersonsGE.PreferredBillingAddress)
                {
                    case "Billing Address":
                        PreferredAddress = Application.GetEntityObject("Addresses", oPersonsGE.BillingAddressID);
                        break;
                    case "Business Address":
                        PreferredAddress = Application.GetEntityObject("Addresses", oPersonsGE.AddressID);
                        break;
                    default:
                        PreferredAddress = Application.GetEntityObject("Addresses", oPersonsGE.HomeAddressID);
                        break;
                }
            }
            else
            {
                switch (oPersonsGE.PreferredShippingAddress)
                {
                    case "Billing Address":
                        PreferredAddress = Application.GetEntityObject("Addresses", oPersonsGE.BillingAddressID);
                        break;
                    case "Business Address":
                        PreferredAddress = Application.GetEntityObject("Addresses", oPersonsGE.AddressID);
                        break;
                    default:
                        PreferredAddress = Application.GetEntityObject("Addresses", oPersonsGE.HomeAddressID);
                        break;
                }
            }
            return PreferredAddress;
        }

        /// <summary>
        ///  Gets the preferred billing address for a company, based on the company's
        ///  preferred billing address setting.
        /// </summary>
        /// <param name="oCompanyGE"></param>

        /// <returns></returns>
        public ZalleviaGenericEntityBase GetPreferredAddress(ref CompaniesClass oCompanyGE)
        {

            // 'Billing Address' selects BillingAddressID; any other value, including empty, falls
            // back to AddressID.
            ZalleviaGenericEntityBase PreferredAddress;
            switch (Methods.SafeString(oCompanyGE.GetValue("PreferredBillingAddress")))
            {
                case "Billing Address":
                    PreferredAddress = Application.GetEntityObject("Addresses", oCompanyGE.BillingAddressID);
                    break;
                default:
                    PreferredAddress = Application.GetEntityObject("Addresses", oCompanyGE.AddressID);
                    break;
            }

            return PreferredAddress;
        }

        /// <summary>
        /// Checks the passed in string to see if the reference token is the string that is passed
        /// </summary>
        /// <param name="StringToCheck">String to check for out transaction token</param>
        /// <returns>True if the string passed is a reference transaction True, False otherwish</returns>
        protected virtual bool IsReferenceTransaction(string StringToCheck)
        {
            // Case-insensitive match of the marker kept as CCAccountNumber on stored-token
            // methods, e.g. '-Ref Transaction-' as written by createSavedPaymentRecord; a null
            // argument throws.
            return StringToCheck.ToLower().Equals("-ref transaction-");
        }

        /// <summary>
        /// Forces TLS 1.2 as the connection security requirement.
        /// </summary>
        public void SetTLS()
        {
            // ServicePointManager settings are process-wide and affect every HTTP connection the
            // application opens, not only the PayPal client.
            ServicePointManager.Expect100Continue = true;
            // The assignment replaces the whole protocol set, leaving TLS 1.2 as the only allowed
            // protocol.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //TLS1.2 is now required by PayPal
            // Limits simultaneous connections per endpoint for service points created after this
            // call.
            ServicePointManager.DefaultConnectionLimit = 2;
        }


        /// <summary>
        /// Logging function for all types of sdk objects
        /// </summary>
        /// <param name="type"></param>
        /// <param name="o"></param>
        public void LogObject(string type, Object o)
        {
            // Writes nothing unless SetupGatewayConnection found ISLOGGING true.
            if (_isLogging)
            {
                // Converts the object into a separate JSON tree so values can be masked without
                // changing the object itself.
                Newtonsoft.Json.Linq.JToken logToken = o == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(o);
                // Every property named number or security_code, at any depth, is replaced with
                // '****' before serialization.
                if (logToken != null)
                {
                    // Card numbers and security codes are never written to the log
                    foreach (Newtonsoft.Json.Linq.JToken sensitiveToken in logToken.SelectTokens("$..number").Concat(logToken.SelectTokens("$..security_code")).ToList())
                        sensitiveToken.Replace("****");
                }
                // A null object is serialized as JSON null.
                var jsonSerializeResult = JsonConvert.SerializeObject(logToken, Newtonsoft.Json.Formatting.Indented);
                // The exception publisher serves as the log sink; the message is the label
                // followed by the indented JSON.
                ExceptionManager.Publish(new Exception(type + ": " + jsonSerializeResult));
            }
        }

        // Note: Not calling this anywhere because the clientToken is not currently tracked on front end
        public clientTokenResponse GetClientToken(clientTokenRequest tokenPayload)
        {
            // Posts the payload to the identity token endpoint; returns the parsed token on HTTP
            // success and null otherwise, logging the raw body on failure.
            clientTokenResponse retVal = null;
            LogObject("Client Token Request", tokenPayload);

            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.POST, // REST Method
            payPalConnection,
            clientTokenURL,
            tokenPayload,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {

                retVal = JsonConvert.DeserializeObject<clientTokenResponse>(responseRequest.Item2.Content);
                LogObject("Client Token Response", retVal);
            }
            else
            {
                LogObject("Client Token Response - Failed", responseRequest.Item2.Content);
            }

            return retVal;
        }

        /// <summary>
        ///  Simple order checkout for PayPal.  Accepts address, amount, tax and invoice.
        ///  Address and amount are required.
        /// </summary>
        /// <param name="createOrderRequest"></param>
        /// <returns></returns>
        public createPaymentResponse SimpleOrderCheckout(createOrderRequest createOrderRequest)
        {
            // Creates an order from a request built by the caller, using the stored OAuth
            // response; null means the call failed and the raw failure body was logged.
            createPaymentResponse retVal = null;
            LogObject("Create Order Request", createOrderRequest);
            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.POST, // REST Method
            payPalConnection,
            ordersURL,
            createOrderRequest,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {

                retVal = JsonConvert.DeserializeObject<createPaymentResponse>(responseRequest.Item2.Content);
                LogObject("Simple Order Response", retVal);
            }
            else
            {
                LogObject("Simple Order Response - Failed", responseRequest.Item2.Content);
            }

            return retVal;
        }

        public createPaymentResponse ConfirmPaymentSource(confirmPaymentSourceRequest confirmPaymentSourceRequest, string id)
        {
            // The id fills the order placeholder in the path, and a successful body is read as an
            // order response.
            createPaymentResponse retVal = null;
            LogObject("Confirm Payment Source Request", confirmPaymentSourceRequest);
            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.POST, // REST Method
            payPalConnection,
            confirmPaymentSourceURL.Replace("{id}", id),
            confirmPaymentSourceRequest,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {

                retVal = JsonConvert.DeserializeObject<createPaymentResponse>(responseRequest.Item2.Content);
                LogObject("Confirm Payment Source Response", retVal);
            }
            else
            {
                LogObject("Confirm Payment Source Response - Failed", responseRequest.Item2.Content);
            }

            return retVal;
        }

        public createPaymentResponse CaptureOrder(string id)
        {
            // Captures an order by id with no request body; the request is not logged, only the
            // response.
            createPaymentResponse retVal = null;

            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.POST, // REST Method
            payPalConnection,
            captureOrderURL.Replace("{id}", id),
            null,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {

                retVal = JsonConvert.DeserializeObject<createPaymentResponse>(responseRequest.Item2.Content);
                LogObject("Capture Order Response", retVal);
            }
            else
            {
                LogObject("Capture Order Response - Failed", responseRequest.Item2.Content);
            }

            return retVal;
        }

        /// <summary>
        /// Sends the patch operations for the order; returns true on HTTP success and false
        /// otherwise, after logging the failure body.
        /// </summary>
        public bool PatchOrder(string orderId, List<PatchRequest> request)
        {
            // Log the request
            LogObject("Patch Order Request", request);

            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.PATCH, // REST Method
            payPalConnection,
            patchOrdersURL.Replace("{orderId}", orderId),
            request,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {
                LogObject("Patch Order Response", "success");
                return true;
            }
            else
            {
                LogObject("Patch Order Response - Failed", responseRequest.Item2.Content);
                return false;
            }


        }

        /// <summary>
        /// Creates a vault token by POST to the same path that GetTokens reads with GET; returns
        /// null on failure, in which case AuthorizeCreditCard goes on to place a normal order.
        /// </summary>
        public Payment_Tokens CreatePaymentToken(createTokenRequest createTokenRequest)
        {
            // Log the request
            LogObject("Create Token Request", createTokenRequest);
            Payment_Tokens retVal = null;

            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.POST, // REST Method
            payPalConnection,
            getTokensURL,
            createTokenRequest,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {
                // Set model to response value
                retVal = JsonConvert.DeserializeObject<Payment_Tokens>(responseRequest.Item2.Content);
                LogObject("Create Token Response", retVal);

            }
            else
            {
                LogObject("Create Token Response - Failed", responseRequest.Item2.Content);
            }

            return retVal;
        }

        /// <summary>
        /// Authorizes an order by id with no request body; returns null and logs the raw body on
        /// failure.
        /// </summary>
        public createPaymentResponse AuthorizeOrder(string id)
        {
            createPaymentResponse retVal = null;

            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.POST, // REST Method
            payPalConnection,
            authorizeOrderURL.Replace("{id}", id),
            null,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {

                retVal = JsonConvert.DeserializeObject<createPaymentResponse>(responseRequest.Item2.Content);
                LogObject("Authorize Order Response", retVal);
            }
            else
            {
                LogObject("Authorize Order Response - Failed", responseRequest.Item2.Content);
            }

            return retVal;
        }

        /// <summary>
        /// Lists the vault tokens of one customer; returns null when the call fails.
        /// </summary>
        public savedTokenResponse GetTokens(string customerId)
        {
            savedTokenResponse retVal = null;

            // Uses a key value pair instead of encoding a model in the URL. https://stackoverflow.com/a/5182225
            Dictionary<string, string> queryParams = new Dictionary<string, string> { { "customer_id", customerId } };

            // customer_id goes into the query string as a key-value parameter, and no body is
            // sent.
            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.GET, // REST Method
            payPalConnection,
            getTokensURL,
            null,
            queryParams,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {
                retVal = JsonConvert.DeserializeObject<savedTokenResponse>(responseRequest.Item2.Content);
                LogObject("Get Token Response", retVal);
            }
            else
            {
                LogObject("Get Token Response - Failed", responseRequest.Item2.Content);

            }

            return retVal;
        }



        /// <summary>
        /// Deletes the vault token, then removes the matching saved payment method from the
        /// customer record. A 404 from PayPal counts as deleted but leaves any local record in
        /// place; other failures return false.
        /// </summary>
        public bool DeleteToken(string tokenId, string customerId)
        {
            responseRequest = Library.RestSharpWrapper.MakeRestSharpCall
            (Method.DELETE, // REST Method
            payPalConnection,
            deleteTokenURL.Replace("{tokenId}", tokenId),
            null,
            null,
         oAuthResponse
         );


            if (responseRequest.Item2.IsSuccessful)
            {
                // The result then depends on the local delete, which throws when saving the
                // customer fails.
                return deleteSavedPaymentMethodMatch(customerId, tokenId);

            }

            // A token that the vault does not hold counts as deleted; any other failure does not.
            return responseRequest.Item2.StatusCode == HttpStatusCode.NotFound;
        }

        /// <summary>
        /// Example: status 6 with RecordID 42 gives 'ZDA-42'; otherwise the OrderID of the first
        /// payment line is returned as text, so such payments need at least one line.
        /// </summary>
        private string GetClientReferenceCode(PaymentsEntity PaymentGE)
        {
            if (PaymentGE.PaymentStatusID == 6)
            {
                return string.Format("ZDA-{0}", PaymentGE.RecordID);
            }
            else
            {
                return Convert.ToString(PaymentGE.SubTypes["PaymentLines"][0].GetValue("OrderID"));
            }
        }

        /// <summary>
        /// Gets correct payment type for PaymentTypes
        /// </summary>
        /// <param name="matchingResults"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetPaymentTypeID(matchingResults matchingResults, string type)
        {
            // Translates PayPal card brands into local payment type names, e.g. 'AMEX' into
            // 'American Express', then takes the payment type with that name in the order's
            // currency. An unlisted brand leaves the name empty; when nothing matches, Find
            // returns null and reading id throws.
            string matchingString = string.Empty;
            // Match payment method to dropdown options
            switch (type)
            {

                case "VISA":
                    matchingString = "Visa";
                    break;

                case "MASTERCARD":
                    matchingString = "MasterCard";
                    break;

                case "DISCOVER":
                    matchingString = "Discover";
                    break;

                case "AMEX":
                    matchingString = "American Express";
                    break;

                case "JCB":
                    matchingString = "JCB";
                    break;

            }
            // Name and currency must both match; the first match in the list wins.
            paymentTypeInformation matchingPaymentGE = matchingResults.paymentTypes.Find(x => x.type.Equals(matchingString) && x.currencyTypeID.Equals(matchingResults.currencyTypeId));

            return matchingPaymentGE.id;
        }

        /// <summary>
        ///  Gets and sets merchant attributes from the database.
        /// </summary>
        /// <param name="id"></param>
        public void getAndSetMerchantAttributes(int id)

        {

            // Loads one merchant account: its AuthType chooses the intent, and each attribute row
            // from the stored procedure is added to the merchant values that
            // SetupGatewayConnection reads.
            string spName = Application.GetEntityBaseDatabase("IntegrationSystem") + "..spGetRelatedMerchantAccountAttribute";
            IDataParameter[] p = new IDataParameter[1];
            p[0] = ZalleviaDataAction.GetDataParameter("MerchantID", SqlDbType.Int, id);

            ZalleviaGenericEntityBase oMerchantAccount = Application.GetEntityObject("MerchantAccounts", id);
            // The comparison is exact, so only 'AuthOnly' selects AUTHORIZE; every other value,
            // including empty, selects CAPTURE.
            if (Methods.SafeString(oMerchantAccount.GetValue("AuthType")).Equals("AuthOnly"))
            {
                // v2 Endpoint
                authType = Utilities.Enums.intent.AUTHORIZE;
            }
            else
            {
                authType = Utilities.Enums.intent.CAPTURE;
            }

            DataTable dt = ZalleviaDataAction.GetDataTableParametrized(spName, CommandType.StoredProcedure, p);
            foreach (DataRow dr in dt.Rows)
            {
                // Keys are upper-cased so rows stored in any case match the enum names, e.g.
                // 'IsLogging' becomes 'ISLOGGING'.
                m_MerchantValues.Add(Methods.SafeString(dr["Attribute"]).ToUpper(), Methods.SafeString(dr["Value"]));
            }

        }

        /// <summary>
        /// Runs a stored procedure that returns two result sets: the first holds the order (ID,
        /// BillToID, BillToCompanyID, CurrencyTypeID), the second the payment types. Without order
        /// rows the ids stay zero; the payment type list is always created, possibly empty.
        /// </summary>
        public matchingResults getOrderIdByPONumber(string poNumber, int merchantId)
        {
            string spName = Application.GetEntityBaseDatabase("IntegrationSystem") + "..spGetOrderIdByPONumber";
            IDataParameter[] p = new IDataParameter[2];
            p[0] = ZalleviaDataAction.GetDataParameter("PONumber", SqlDbType.NVarChar, poNumber);
            p[1] = ZalleviaDataAction.GetDataParameter("MerchantID", SqlDbType.Int, merchantId);
            DataSet ds = ZalleviaDataAction.GetDataSetParametrized(spName, CommandType.StoredProcedure, p);
            matchingResults results = new matchingResults();
            results.paymentTypes = new List<paymentTypeInformation>();

            // Set up payment orders from result dataset
            if (ds != null && ds.Tables != null && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0)
            {
                // Only the first order row is read.
                results.orderId = Methods.SafeInt(ds.Tables[0].Rows[0]["ID"]);
                results.personId = Methods.SafeInt(ds.Tables[0].Rows[0]["BillToID"]);
                results.companyid = Methods.SafeInt(ds.Tables[0].Rows[0]["BillToCompanyID"]);
                results.currencyTypeId = Methods.SafeInt(ds.Tables[0].Rows[0]["CurrencyTypeID"]);
            }

            // Set up payment types from result dataset
            if (ds != null && ds.Tables != null && ds.Tables[1].Rows != null && ds.Tables[1].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[1].Rows)
                {
                    // CCName becomes type, the value that GetPaymentTypeID matches brand names
                    // against.
                    results.paymentTypes.Add(new paymentTypeInformation
                    {
                        id = Methods.SafeInt(row["ID"]),
                        name = Methods.SafeString(row["PaymentTypeName"]),
                        type = Methods.SafeString(row["CCName"]),
                        currencyTypeID = Methods.SafeInt(row["CurrencyTypeID"]),
                    });
                }
            }

            return results;
        }



        /// <summary>
        /// Fills the card's billing address and builds the customer for the payment's party; throws
        /// when the payment has no order data. With OnlyOrderInfo true, only an empty billing
        /// address is attached. Each address field takes the order's bill-to value and falls back
        /// to the party's preferred address when it is empty.
        /// </summary>
        private void FillPersonOrCompanyBillingInformation(Payment_Source payment_source, PaymentsEntity oPayment, bool OnlyOrderInfo = false, bool isBilling = true)
        {
            DataTable dt = GetPaymentOrderData(oPayment);
            // Placeholder email sent when the person or company has none.
            string emailAddress = "default@email.org";
            Customer customer = null;
            if (payment_source.card.billing_address == null)
            {
                payment_source.card.billing_address = new Models.Address();
            }
            if (dt.Rows.Count > 0)
            {
                if (!OnlyOrderInfo)
                {
                    // 'Individual' uses the person; any other party value uses the company.
                    if (oPayment.PaymentParty.Equals("Individual"))
                    {
                        PersonsClass oPerson = (PersonsClass)Application.GetEntityObject("Persons", oPayment.PersonID);
                        ZalleviaGenericEntityBase preferredAddress = GetPreferredAddress(ref oPerson, isBilling);

                        // Example: an empty BillToCity on the order with City set on the preferred
                        // address sends that City as admin_area_2.
                        payment_source.card.billing_address.address_line_1 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToAddrLine1"])) ? preferredAddress.GetValue("Line1") : dt.Rows[0]["BillToAddrLine1"]);
                        payment_source.card.billing_address.address_line_2 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToAddrLine2"])) ? preferredAddress.GetValue("Line2") : dt.Rows[0]["BillToAddrLine2"]);
                        payment_source.card.billing_address.admin_area_2 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToCity"])) ? preferredAddress.GetValue("City") : dt.Rows[0]["BillToCity"]);
                        payment_source.card.billing_address.admin_area_1 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToState"])) ? preferredAddress.GetValue("StateProvince") : dt.Rows[0]["BillToState"]);
                        payment_source.card.billing_address.postal_code = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToZipCode"])) ? preferredAddress.GetValue("PostalCode") : dt.Rows[0]["BillToZipCode"]);
                        payment_source.card.billing_address.country_code = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToCountryCode"])) ? preferredAddress.GetValue("CountryCode") : dt.Rows[0]["BillToCountryCode"]);
                        // The person's customer id is the record id as text; the phone keeps only
                        // the digits of area code plus number.
                        customer = new Customer
                        {
                            id = Methods.SafeString(oPerson.RecordID),
                            email_address = string.IsNullOrEmpty(Methods.SafeString(oPerson.Email1)) ? emailAddress : Methods.SafeString(oPerson.Email1),
                            phone = new Phone
                            {
                                phone_number = new PhoneNumber
                                {
                                    national_number = Utilities.Methods.GetNumbers(Methods.SafeString(oPerson.PhoneAreaCode + oPerson.Phone))
                                }
                            }
                        };
                    }
                    else
                    {

                        // Company customers get a 'C' before the record id, which
                        // deleteSavedPaymentMethodMatch and createSavedPaymentRecord use to tell
                        // companies from persons; the phone comes from the main phone object.
                        CompaniesClass oCompany = (CompaniesClass)Application.GetEntityObject("Companies", oPayment.CompanyID);
                        ZalleviaGenericEntityBase preferredAddress = GetPreferredAddress(ref oCompany);

                        payment_source.card.billing_address.address_line_1 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToAddrLine1"])) ? preferredAddress.GetValue("Line1") : dt.Rows[0]["BillToAddrLine1"]);
                        payment_source.card.billing_address.address_line_2 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToAddrLine2"])) ? preferredAddress.GetValue("Line2") : dt.Rows[0]["BillToAddrLine2"]);
                        payment_source.card.billing_address.admin_area_2 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToCity"])) ? preferredAddress.GetValue("City") : dt.Rows[0]["BillToCity"]);
                        payment_source.card.billing_address.admin_area_1 = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToState"])) ? preferredAddress.GetValue("StateProvince") : dt.Rows[0]["BillToState"]);
                        payment_source.card.billing_address.postal_code = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToZipCode"])) ? preferredAddress.GetValue("PostalCode") : dt.Rows[0]["BillToZipCode"]);
                        payment_source.card.billing_address.country_code = Methods.SafeString(string.IsNullOrEmpty(Methods.SafeString(dt.Rows[0]["BillToCountryCode"])) ? preferredAddress.GetValue("CountryCode") : dt.Rows[0]["BillToCountryCode"]);

                        // PayPal only allows 32 characters Reference: https://developer.paypal.com/docs/api/orders/v2/#definition-customer_vaulting
                        customer = new Customer
                        {
                            id = "C" + Methods.SafeString(oCompany.RecordID),
                            email_address = string.IsNullOrEmpty(Methods.SafeString(oCompany.MainEmail)) ? emailAddress : Methods.SafeString(oCompany.MainEmail),
                            phone = new Phone
                            {
                                phone_number = new PhoneNumber
                                {
                                    national_number = Utilities.Methods.GetNumbers(Methods.SafeString(string.Concat(oCompany.MainPhoneIDObject.GetValue("AreaCode"), oCompany.MainPhoneIDObject.GetValue("Phone"))))
                                }
                            }
                        };

                    }

                    // Orders other than status 6 attach the customer to the card and ask for
                    // vaulting on success; status 6 puts the customer on the payment source used
                    // by the token request.
                    if (oPayment.PaymentStatusID != 6)
                    {
                        payment_source.card.attributes = new Models.Attributes
                        {
                            customer = customer,
                            vault = new Vault
                            {
                                store_in_vault = storeInVaultOnSuccess
                            }
                        };
                    }
                    else
                    {
                        payment_source.customer = customer;
                    }

                }
            }
            else
            {
                throw new Exception(CultureUtility.GetCultureLocal("ElectronicPaymentAuthorizeNet.ElectronicPaymentAuthorizeNet.GetAuthorization.InfromationUnavailable", "Could not obtain transaction specific information for authorization.", ZalleviaUserCredentials));
            }
        }

        /// <summary>
        /// Finds the customer's saved payment method whose ReferenceTransactionNumber equals the
        /// token and deletes it. Example: 'C77' targets company 77's CompanySavedPaymentMethods,
        /// while '77' targets person 77. No matching record also returns true.
        /// </summary>
        public bool deleteSavedPaymentMethodMatch(string customer_id, string token_id)
        {
            long customerRecordID;
            string ErrorMessage = string.Empty;
            string entityName = "Persons";
            String subTypeName = "PersonSavedPaymentMethods";

            if (customer_id.Contains("C"))
            {
                // Every 'C' is removed before parsing, so the id must be the prefix followed by
                // digits.
                customerRecordID = Methods.SafeLong(customer_id.Replace("C", ""));
                entityName = "Companies";
                subTypeName = "CompanySavedPaymentMethods";
            }
            else
            {
                customerRecordID = Methods.SafeLong(customer_id);

            }
            ZalleviaGenericEntityBase remotePaymentMethodGE = Application.GetEntityObject(entityName, customerRecordID);
            ZalleviaGenericEntityBase spmGE = remotePaymentMethodGE.SubTypes[subTypeName].Find("ReferenceTransactionNumber", token_id);

            if (spmGE == null)
            {
                return true;
            }

            // Delete and save
            spmGE.Delete();
            // The delete takes effect only when the parent entity is saved; a failed save throws
            // with its error text.
            if (!remotePaymentMethodGE.Save(false, ref ErrorMessage))
            {
                throw new Exception(string.Format("PayPal Unable to delete saved payment for {0} id {1}. Error: {2}.", entityName, customerRecordID, ErrorMessage));
            }

            return true;
        }

        /// <summary>
        /// Creates a saved payment method for a vault token: the PayPal order id is looked up as PO
        /// number to get the currency and payment types, the card brand picks PaymentTypeID, and
        /// the customer id chooses person or company as in deleteSavedPaymentMethodMatch.
        /// </summary>
        public SPMResponse createSavedPaymentRecord(int merchantAccountID, string paypal_order_id, string customer_id, Payment_Source payment_Source, string token_id)
        {

            string ErrorMessage = string.Empty;
            long customerRecordID;
            string entityName = "Persons";
            String subTypeName = "PersonSavedPaymentMethods";
            ZalleviaGenericEntityBase entityObject;
            ZalleviaGenericEntityBase subTypeObject;

            // The PayPal order id is searched as the order's PO number for this merchant account.
            matchingResults matchingResults = getOrderIdByPONumber(paypal_order_id, merchantAccountID);

            // From card object: https://developer.paypal.com/docs/api/payment-tokens/v3/#definition-card_private
            long paymentTypeID = GetPaymentTypeID(matchingResults, payment_Source.card.brand);

            if (customer_id.Contains("C"))
            {
                customerRecordID = Methods.SafeLong(customer_id.Replace("C", ""));
                entityName = "Companies";
                subTypeName = "CompanySavedPaymentMethods";
            }
            else
            {
                customerRecordID = Methods.SafeLong(customer_id);
            }

            entityObject = Application.GetEntityObject(entityName, customerRecordID);

            subTypeObject = entityObject.SubTypes[subTypeName].Add();

            // The name is 'SPM ' plus today's short date in the current culture.
            subTypeObject.SetValue("Name", "SPM " + System.DateTime.Now.ToString("d"));
            subTypeObject.SetValue("Description", "Created by PayPal Webhook");
            // The marker lets IsReferenceTransaction recognize this method as a stored token
            // later; only the card's last digits are kept in CCPartial.
            subTypeObject.SetValue("CCAccountNumber", "-Ref Transaction-");
            subTypeObject.SetValue("CCPartial", "xxxxxxxxxx" + payment_Source.card.last_digits);
            // expiry must be exactly 'yyyy-MM'; it parses to the first day of that month, serves
            // as expire, end and reference expiration date, and any other format throws
            // FormatException.
            subTypeObject.SetValue("CCExpireDate", DateTime.ParseExact(payment_Source.card.expiry, "yyyy-MM", null).Date);
            subTypeObject.SetValue("StartDate", System.DateTime.Now.Date);
            subTypeObject.SetValue("EndDate", DateTime.ParseExact(payment_Source.card.expiry, "yyyy-MM", null).Date);
            subTypeObject.SetValue("PaymentTypeID", paymentTypeID);
            subTypeObject.SetValue("ReferenceTransactionNumber", token_id);
            subTypeObject.SetValue("ReferenceExpiration", DateTime.ParseExact(payment_Source.card.expiry, "yyyy-MM", null).Date);
            // Save the SPM on the Person or Company
            if (!entityObject.Save(false, ref ErrorMessage))
            {
                // A failed save throws, so no result is returned in that case.
                throw new Exception(string.Format("PayPal Webhook: failed to create SPM for {0} with ID {1}. Error: {2}", entityName, customerRecordID, ErrorMessage));
            }
            // Reports which entity and sub-type received the record, together with the customer's
            // record id.
            return new PayPal.Models.SPMResponse
            {
                EntityName = entityName,
                SubTypeEntityName = subTypeName,
                RecordId = customerRecordID,
                SpmRecordId = entityObject.RecordID
            };
        }

        #endregion Utilities
    }
}
