/*
 * Process component that handles a stored PayPal webhook and, for the token-created event, creates
 * a saved payment record. Config takes the entity from property "GEObject" or loads it from
 * "WebhookResponses" by "GEObjectID". Run checks the merchant account setting, deserializes the
 * record's RawData and stores the event type. For tokenCreatedWebhook it reads the vault token id,
 * customer id and optional order id before calling the gateway. Success marks the record Completed
 * with a log line; any failure writes the message to Log and returns FAILURE.
 */
using System;
using System.Configuration;
using Zallevia.Applications.OrderEntry.Payments;
using Zallevia.Framework.Application;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Integrations.Utilities;
using Newtonsoft.Json;
using Zallevia.PayPal.Models;
using static Zallevia.PayPal.Models.EndpointResponse;

namespace Zallevia.PayPal.ProcessFlows
{
    public class WebhookProcessorPC : ProcessComponentBase
    {
        public ZalleviaGenericEntityBase GEObject;

        protected enum ResultCodes
        {
            SUCCESS,
            FAILURE
        }

        public override void Config(ZalleviaApplication ApplicationObject)
        {
            base.Config(ApplicationObject);

            GEObject = (ZalleviaGenericEntityBase)Properties.GetProperty("GEObject");
            if (GEObject == null)
            {
                GEObject = Application.GetEntityObject("WebhookResponses", Methods.SafeLong(Properties.GetProperty("GEObjectID")));
            }
        }
        public override string Run()
        {
            var rc = ResultCodes.SUCCESS;
            var errorMessage = string.Empty;
            try
            {
                if (GEObject == null)
                {
                    throw new Exception("PayPal Webhook: GEObject is null.");
                }

                var merchantAccountID = ConfigurationManager.AppSettings["Zallevia.PayPal.MerchantAccountID"];
                var nMerchantAccountId = Methods.SafeInt(merchantAccountID);
                if (nMerchantAccountId <= 0)
                {
                    throw new Exception("Missing 'Zallevia.PayPal.MerchantAccountID' entry in config file.");
                }

                // RawData holds the webhook JSON; a missing event_type stops processing with an
                // error.
                var rawResponse = JsonConvert.DeserializeObject<webhookResponse>(Methods.SafeString(GEObject.GetValue("RawData")));

                if (rawResponse == null || rawResponse.event_type == null)
                {
                    throw new Exception($"PayPal Webhook: response or event_type is null for webhook id {GEObject.RecordID}.");
                }

                // Set before the event check, so the type is also kept on error paths that reach
                // the catch, which saves the record.
                GEObject.SetValue("Type", rawResponse.event_type);

                // Only this event type does any work; other types return SUCCESS, and this method
                // saves nothing for them.
                if (rawResponse.event_type.Equals(PayPalElectronicPayment.tokenCreatedWebhook))
                {
                    if (rawResponse.resource == null)
                    {
                        throw new Exception($"PayPal Webhook: resource is not defined for webhook id {GEObject.RecordID}.");
                    }

                    var id = rawResponse.resource?.id; // vault id token
                    var customerId = rawResponse.resource?.customer?.id;

                    if (id == null || customerId == null)
                    {
                        throw new Exception($"PayPal Webhook: response id or customer_id are not defined for webhook id {GEObject.RecordID}.");
                    }

                    // The order id is optional and may be null; it is passed on as given.
                    var orderIdStr = rawResponse.resource?.metadata?.order_id;

                    var gatewayMethods = new PayPalElectronicPayment();
                    gatewayMethods.Config(Application);
                    gatewayMethods.getAndSetMerchantAttributes(nMerchantAccountId);
                    gatewayMethods.SetupGatewayConnection();

                    // Uses the same merchant account as the payment flow; the returned entity name
                    // and record id go into the log.
                    var spmResponse = gatewayMethods.createSavedPaymentRecord(nMerchantAccountId, orderIdStr, customerId, rawResponse.resource?.payment_source, id);

                    GEObject.SetValue("Completed", true);
                    GEObject.SetValue("Log", $"New SPM created for {spmResponse.EntityName} with ID {spmResponse.RecordId}");
                    // A failed save throws, so the catch writes the error to Log and saves again.
                    if (!GEObject.Save(false, ref errorMessage))
                    {
                        throw new Exception(errorMessage);
                    }
                }
            }
            catch (Exception excep)
            {
                if (GEObject != null)
                {
                    GEObject.SetValue("Log", excep.Message);
                    GEObject.Save(false, ref errorMessage);
                }
                ExceptionManager.Publish(excep);
                rc = ResultCodes.FAILURE;
            }

            return rc.ToString();
        }
    }
}
