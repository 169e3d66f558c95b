/*
 * Handles each request routed to this PayPal service controller. It reads the merchant account id
 * from the app config, takes credentials from the caller's authenticated context or from the
 * service application, and sets up a PayPalElectronicPayment gateway for that merchant. The
 * lowercased controller name then picks one action. That action reads headers and the JSON body,
 * then calls a gateway method or saves an entity record, and it may fill a field of a
 * SuccessClass. An exception at any stage becomes a BadRequest with an ErrorClass JSON body and is
 * published; otherwise the SuccessClass is returned as JSON with status Ok.
 */
using System.Configuration;
using Zallevia.Security.Provider;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Services.Framework.Endpoints;
using Zallevia.Integrations.Utilities;
using Zallevia.Security.Provider.Factory;
using System;
using Zallevia.Applications.OrderEntry.Payments;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.PayPal.Models;
using Newtonsoft.Json;

namespace Zallevia.PayPal.Endpoint
{
    public class PayPalEndpoints : ServiceController
    {
        /// <summary>
        /// A single try covers the config lookup, the credential and gateway setup and the chosen
        /// action. A failure at any of these stages therefore produces the same BadRequest
        /// response, built in the catch block.
        /// </summary>
        public override ServiceResponse ProcessRequest(ServiceRequestContext context)
        {
            var retVal = new ServiceResponse();
            try  
            {
                // Any setting that SafeInt turns into zero or less stops the request here, before
                // credentials or the gateway are touched. The exception message becomes the error
                // text sent back.
                int merchantId = Methods.SafeInt(ConfigurationManager.AppSettings["Zallevia.PayPal.MerchantAccountID"]);
                if (merchantId <= 0)
                    throw new Exception("Missing 'Zallevia.PayPal.MerchantAccountID' entry in config file.");

                UserCredentials credentials;
                // When an authenticated context exists, the call runs under the caller's own
                // credentials. Otherwise it falls back to the service application's credentials,
                // so requests without an authenticated context can still go ahead.
                var auth = ServiceCredentialContainerFactory.Instance.GetAuthenticatedContext();

                if (auth != null)
                {
                    credentials = auth.ContextUserCredentials.Clone(false);
                }
                else
                {
                    credentials = ServiceApplicationCredentialFactory.Instance.GetServiceApplicationCredentails(true).Clone(false);
                }

                DataAction action = new DataAction(credentials);
                ZalleviaApplication app = new ZalleviaApplication(credentials);
                // The gateway is configured with the same application object that later creates
                // entity records, so both work under these credentials.
                PayPalElectronicPayment transGate = new PayPalElectronicPayment();
                transGate.Config(app);

                // Request parameters
                ElectronicPaymentAuthorizationParams authParams = new ElectronicPaymentAuthorizationParams();
                // Lowercasing makes the match case-insensitive, so a controller name of
                // PayPalToken reaches the paypaltoken case. A name that matches no case runs no
                // action and still returns Ok with a body holding only the success status.
                string action_name = context.ControllerName.ToLower();
                string personIds = string.Empty;     // comma-separated ids ex. "2,3,5,7,11"
                string paymentId = string.Empty;
                string objectId = string.Empty;

                // Shared by the confirm, authorize, capture and create cases, which all put a
                // createPaymentResponse under the response field.
                createPaymentResponse createPayment;
                confirmPaymentSourceRequest confirmSourceRequest;     //3/28/2023

                // SuccessClass leaves out null fields when serialized. The JSON holds only what
                // the chosen action sets plus status, for example
                // {"token":{...},"status":"success"} for paypaltoken.
                EndpointResponse.SuccessClass response = new EndpointResponse.SuccessClass();

                // Merchant attributes are loaded before the connection is set up. Both steps run
                // for every action, including webhook and createremotepayment, which only read
                // ComponentInfo or save a record.
                transGate.getAndSetMerchantAttributes(merchantId);
                transGate.SetupGatewayConnection();

                switch (action_name)
                {
                    case "webhook":
                        // Stores the webhook as received, without parsing it: the raw body plus
                        // all headers serialized to JSON. ComponentInfo fills the System column.
                        ZalleviaGenericEntityBase webhookRecord = app.GetEntityObject("WebhookResponses", -1);
                        webhookRecord.SetValue("System", transGate.ComponentInfo);
                        webhookRecord.SetValue("RawData", context.Content.ReadAsString());
                        webhookRecord.SetValue("Headers", JsonConvert.SerializeObject(context.Headers));
                        webhookRecord.Save(false);
                        break;
                    case "paypaltoken":
                        // The body is read as a clientTokenRequest, which carries only
                        // customer_id.
                        clientTokenRequest payload = JsonConvert.DeserializeObject<clientTokenRequest>(context.Content.ReadAsString());
                        EndpointResponse.clientTokenResponse cTokenResponse = transGate.GetClientToken(payload);
                        // client_id comes from the merchant's USERNAME attribute, and accessToken
                        // is left unset. Since authTokenResponse lacks the null-ignoring
                        // attribute, accessToken shows up as null in the output.
                        response.token = new EndpointResponse.authTokenResponse()
                        {
                            client_token = cTokenResponse.client_token,
                            client_id = transGate.GetMerchantConfigValue(PayPalElectronicPayment.Attributes.USERNAME.ToString()),
                            auth_type = transGate.authType.ToString()
                        };
                        break;
                    case "paypalconfirmpaymentsource":    //3/28/2023 add Confirm Payment Source
                        if (!context.Headers.ContainsKey("id"))     // purchase unit id needed to confirm
                            throw new Exception("Missing header 'id'");
                        // Each header value is a string array and only the first entry is used. A
                        // header that is present but has no values throws here and ends as a
                        // BadRequest.
                        objectId = Methods.SafeString(((string[])context.Headers["id"])[0]);

                        confirmSourceRequest = JsonConvert.DeserializeObject<confirmPaymentSourceRequest>(context.Content.ReadAsString());
                        // The body supplies the payment source, and the id header names the order
                        // it is confirmed against.
                        createPayment = transGate.ConfirmPaymentSource(confirmSourceRequest, objectId);
                        response.response = createPayment;
                        break;
                    case "paypalauthorizeorder":
                        if (!context.Headers.ContainsKey("id"))     // purchase unit id needed to confirm
                            throw new Exception("Missing header 'id'");
                        objectId = Methods.SafeString(((string[])context.Headers["id"])[0]);

                        confirmSourceRequest = JsonConvert.DeserializeObject<confirmPaymentSourceRequest>(context.Content.ReadAsString());
                        // AuthorizeOrder is given only the order id from the header.
                        createPayment = transGate.AuthorizeOrder(objectId);
                        response.response = createPayment;
                        break;
                    case "paypalcaptureorder":
                        if (!context.Headers.ContainsKey("id"))     // purchase unit id needed to confirm
                            throw new Exception("Missing header 'id'");
                        objectId = Methods.SafeString(((string[])context.Headers["id"])[0]);

                        confirmSourceRequest = JsonConvert.DeserializeObject<confirmPaymentSourceRequest>(context.Content.ReadAsString());
                        // CaptureOrder is likewise given only the order id from the header.
                        createPayment = transGate.CaptureOrder(objectId);
                        response.response = createPayment;
                        break;
                    case "paypalcreateorder":
                        // The whole order comes from the body (intent, purchase units and optional
                        // payment source); no header is read.
                        createOrderRequest createOrderRequest = JsonConvert.DeserializeObject<createOrderRequest>(context.Content.ReadAsString());
                        createPayment = transGate.SimpleOrderCheckout(createOrderRequest); 
                        response.response = createPayment;
                        break;
                    case "paypalgetsavedtokens":
                        if (!context.Headers.ContainsKey("customer_id"))
                            throw new Exception("Missing header 'customer_id'");
                        // The customer's saved tokens are returned under the tokens field.
                        objectId = Methods.SafeString(((string[])context.Headers["customer_id"])[0]);
                        response.tokens = transGate.GetTokens(objectId);
                        break;
                    case "paypalsavetoken":
                        // The newly created token is returned under new_token.
                        createTokenRequest tokenRequest = JsonConvert.DeserializeObject<createTokenRequest>(context.Content.ReadAsString());
                        response.new_token = transGate.CreatePaymentToken(tokenRequest);
                        break;
                    case "paypaldeletetoken":
                        // token_id is checked before customer_id, so a request missing both
                        // reports only token_id.
                        if (!context.Headers.ContainsKey("token_id"))
                            throw new Exception("Missing header 'token_id'");
                        if (!context.Headers.ContainsKey("customer_id"))
                            throw new Exception("Missing header 'customer_id'");

                        string paymentTokenId = Methods.SafeString(((string[])context.Headers["token_id"])[0]);
                        string customerId = Methods.SafeString(((string[])context.Headers["customer_id"])[0]);

                        // A false result becomes an exception. The caller then gets a BadRequest
                        // that names the token, instead of an Ok with an empty success body.
                        if (transGate.DeleteToken(paymentTokenId, customerId) == false)
                            throw new Exception($"Could not delete payment token '{paymentTokenId}'");
                        break;
                    case "createremotepayment":
                        // save is optional and defaults to false. When the header is present, its
                        // first value is read with SafeBool.
                        bool saveForFuture = false;
                        if (!context.Headers.ContainsKey("record_id"))
                            throw new Exception("Missing header 'record_id'");
                        if (!context.Headers.ContainsKey("entity_id"))
                            throw new Exception("Missing header 'entity_id'");
                        if (context.Headers.ContainsKey("save"))
                            saveForFuture = Methods.SafeBool(((string[])context.Headers["save"])[0]);   // optional use of 'save'
                        // record_id may hold several comma-separated ids, such as "2,3,5". It is
                        // stored as one string and not split here.
                        personIds = Methods.SafeString(((string[])context.Headers["record_id"])[0]);
                        paymentId = Methods.SafeString(((string[])context.Headers["entity_id"])[0]);
                        // Save remote transaction so that new remote record gets triggered
                        var payment = app.GetEntityObject("Remote Payment Records", -1);
                        // The raw body is saved unparsed next to the ids, so its content is not
                        // checked at this point.
                        payment.SetValue("RawRequest", context.Content.ReadAsString());
                        payment.SetValue("EntityIDRequestedPayment", paymentId);
                        payment.SetValue("EntityRecordIDRequestedPayment", personIds);
                        // merchantId is the config value read at the top, not an input from the
                        // request.
                        payment.SetValue("MerchantAccountID", merchantId);
                        payment.SetValue("IsSaveForFutureUseChecked", saveForFuture);
                        payment.Save(false);
                        break;
                } // switch


                retVal.StatusCode = ServiceResponse.ResponseStatusCode.Ok;
                retVal.Content = new StringContent(JsonConvert.SerializeObject(response), System.Text.Encoding.UTF8, "application/json");
            }
            catch (Exception ex)
            {
                // Every caught exception, including the missing-header and missing-config ones
                // thrown above, maps to BadRequest with its message as the error. For example:
                // {"status":"failure","error":"Missing header 'id'"}.
                retVal.StatusCode = ServiceResponse.ResponseStatusCode.BadRequest;
                retVal.Content = new StringContent(JsonConvert.SerializeObject(new EndpointResponse.ErrorClass(ex.Message)), System.Text.Encoding.UTF8, "application/json");
                ExceptionManager.Publish(ex);
            } // try-catch
            return retVal;
        } // ProcessRequest

    } // PayPalEndpoints
}
