/*
 * Process component that turns a pending remote payment record into an authorized or captured
 * PayPal payment and a local payment record. Config takes the record from property "GEObject" or
 * loads it from "Remote Payment Records" by "GEObjectID". Run reads the merchant account from app
 * settings, deserializes the record's RawRequest and finds the order by the PayPal order id. It
 * then patches the local order id onto the PayPal order and authorizes or captures it. Finally it
 * saves a Payments record with card details and payment lines, may create a saved payment record
 * from vault data, and marks the remote record Completed or Error.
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
    public class RemotePaymentProcessorPC : ProcessComponentBase
    {
        /// <summary>
        /// Set in Config and used throughout Run; if it is null, Run fails at its first check.
        /// </summary>
        public ZalleviaGenericEntityBase GEObject;

        protected enum ResultCodes
        {
            SUCCESS,
            FAILURE
        }

        /// <summary>
        /// A record handed in directly wins; otherwise a missing or unreadable "GEObjectID" becomes
        /// 0 through SafeLong before the lookup.
        /// </summary>
        public override void Config(ZalleviaApplication ApplicationObject)
        {
            base.Config(ApplicationObject);

            GEObject = (ZalleviaGenericEntityBase)Properties.GetProperty("GEObject");
            if (GEObject == null)
            {
                GEObject = Application.GetEntityObject("Remote Payment Records", Methods.SafeLong(Properties.GetProperty("GEObjectID")));
            }
        }
        public override string Run()
        {
            // Starts as SUCCESS and changes to FAILURE only in the catch.
            var rc = ResultCodes.SUCCESS;
            var errorMessage = string.Empty;
            try
            {
                if (GEObject == null)
                {
                    throw new Exception("PayPal Remote Payment Records: GEObject is null.");
                }

                // An absent setting is null, which Convert turns into 0, and non-numeric text also
                // becomes 0 through SafeInt, so both cases raise the missing-entry error.
                var merchantAccountID = ConfigurationManager.AppSettings["Zallevia.PayPal.MerchantAccountID"];
                var nMerchantAccountId = Methods.SafeInt(merchantAccountID);
                if (nMerchantAccountId <= 0)
                {
                    throw new Exception("Missing 'Zallevia.PayPal.MerchantAccountID' entry in config file.");
                }

                // Equals is case-sensitive, so only the exact text "Pending" is processed.
                var sPaymentStatus = Methods.SafeString(GEObject.GetValue("PaymentStatus"));
                var saveForfutureUse = Methods.SafeBool(GEObject.GetValue("IsSaveForFutureUseChecked"));

                // we only process pending ones
                if (sPaymentStatus.Equals("Pending"))
                {
                    // The stored request JSON is read back as a SuccessClass; its status and
                    // response are checked before any field is used.
                    var rawResponse = JsonConvert.DeserializeObject<SuccessClass>(Methods.SafeString(GEObject.GetValue("RawRequest")));

                    if (rawResponse == null || rawResponse.status == "failure")
                    {
                        throw new Exception($"PayPal Remote Payment Records: response or status is failure for remote payment record id {GEObject.RecordID}.");
                    }

                    if (rawResponse.response == null)
                    {
                        throw new Exception($"PayPal Remote Payment Records: response is null for remote payment record id {GEObject.RecordID}.");
                    }

                    // The PayPal order id is used to find the local order by PO number and in
                    // every later gateway call.
                    var sOrderId = rawResponse.response.id;

                    // Config, merchant attributes and the gateway connection are set up in this
                    // order before any gateway call.
                    var gatewayMethods = new PayPalElectronicPayment();
                    gatewayMethods.Config(Application);
                    gatewayMethods.getAndSetMerchantAttributes(nMerchantAccountId);
                    gatewayMethods.SetupGatewayConnection();

                    var entityDetails = gatewayMethods.getOrderIdByPONumber(sOrderId, nMerchantAccountId);

                    // An order id of 0 or less is treated as not found.
                    if (entityDetails.orderId <= 0)
                    {
                        throw new Exception($"PayPal Remote Payment Records: unable to find an order id with PONum '{sOrderId}'. for remote payment record id {GEObject.RecordID}");
                    }

                    // The local order id is passed as text into the patch request.
                    var objPatchOrderRequest = new patchOrderRequest(Methods.SafeString(entityDetails.orderId));

                    //patch the Zallevia Order id to the new PayPal Order
                    int paymentTypeId = -1;
                    decimal amount = 0.0m;
                    // Authorization or capture happens only after the patch succeeds; a failed
                    // patch throws in the else branch.
                    if (gatewayMethods.PatchOrder(sOrderId, objPatchOrderRequest.requests))
                    {
                        string paypalTransactionID = string.Empty;

                        createPaymentResponse authorizeResponse;
                        // An exact, case-sensitive match on "AUTHORIZE"; every other intent is
                        // captured.
                        if (rawResponse.response.intent.Equals("AUTHORIZE"))
                        {
                            authorizeResponse = gatewayMethods.AuthorizeOrder(sOrderId);
                        }
                        else
                        {
                            authorizeResponse = gatewayMethods.CaptureOrder(sOrderId);
                        }

                        if (rawResponse.response.intent.Equals("AUTHORIZE"))
                        {
                            // Takes the first authorization of the first purchase unit, or the
                            // first capture for a capture. That id becomes the auth code and
                            // reference number below.
                            paypalTransactionID = authorizeResponse?.purchase_units[0]?.payments?.authorizations[0]?.id;
                        }
                        else
                        {
                            paypalTransactionID = authorizeResponse?.purchase_units[0]?.payments?.captures[0]?.id;
                        }


                        // Stored before the payment-type check, so the response is kept on the
                        // record even when a later step throws and the catch saves it as Error.
                        GEObject.SetValue("RawResponse", JsonConvert.SerializeObject(authorizeResponse, Formatting.Indented));

                        // The payment type is chosen from the card brand; a result of 0 or less
                        // aborts before any payment is created.
                        paymentTypeId = gatewayMethods.GetPaymentTypeID(entityDetails, authorizeResponse.payment_source.card.brand);

                        // The amount text comes from the first purchase unit, so "25.00" becomes
                        // 25.00; text that cannot be converted gives 0.
                        amount = Methods.SafeDecimal(authorizeResponse.purchase_units?[0]?.amount?.value);

                        if (paymentTypeId <= 0)
                        {
                            throw new Exception($"PayPal Remote Payment Records: failed to find payment type of brand {authorizeResponse.payment_source.card.brand} in Zallevia for merchant account {nMerchantAccountId}");
                        }

                        // do payment thing
                        var payment = (PaymentsEntity)Application.GetEntityObject("Payments", -1);

                        payment.PersonID = entityDetails.personId;
                        payment.CompanyID = entityDetails.companyid;
                        // Payment, deposit and effective dates all take the current local time.
                        payment.PaymentDate = DateTime.Now;
                        payment.DepositDate = DateTime.Now;
                        payment.EffectiveDate = DateTime.Now;
                        payment.PaymentTypeID = paymentTypeId;
                        payment.Comments = "CSHPP";   // just a note
                        payment.CurrencyTypeID = entityDetails.currencyTypeId;
                        payment.CCAccountNumber = "-Ref Transaction-";
                        // Masked card text: last digits 1234 give "XXXX1234".
                        payment.CCPartial = "XXXX" + authorizeResponse.payment_source.card.last_digits;
                        // The expiry must be exactly yyyy-MM and parses to the first day of that
                        // month; any other format throws and marks the record Error.
                        payment.CCExpireDate = Zallevia.PayPal.Utilities.Methods.GetDateFromString(authorizeResponse.payment_source.card.expiry);
                        payment.CCAuthCode = paypalTransactionID;

                        // Tokenization fields
                        payment.SetValue("ReferenceTransactionNumber", paypalTransactionID); // Can send this to capture an already authorized transaction.
                        payment.SetValue("RefundPayeeName", paypalTransactionID);    // not supported currently but pass because it may be used in the future.

                        // add the payment lines...
                        payment.AddPaymentLines(entityDetails.orderId, Methods.SafeDecimal(authorizeResponse.purchase_units[0].amount.value));

                        // On failure, errorMessage carries the save error into the exception text.
                        if (!payment.Save(false, ref errorMessage))
                        {
                            throw new Exception($"PayPal Remote Payment Records: failed to save payment for order '{entityDetails.orderId}'. Error: {errorMessage}");
                        }

                        // if it has vaultID on it, it means it is opt to save for future use, so we should create the SPM to correlate to the new payment record.
                        if (authorizeResponse.payment_source.card.attributes?.vault?.id != null
                            && authorizeResponse.payment_source.card.attributes?.vault?.customer?.id != null)
                        {
                            // Runs only when both the vault id and the vault customer id are
                            // present. The payment is already saved, so an exception here leaves
                            // the payment in place while the remote record is marked Error.
                            gatewayMethods.createSavedPaymentRecord(nMerchantAccountId, authorizeResponse.id
                                , authorizeResponse.payment_source.card.attributes?.vault?.customer?.id
                                , authorizeResponse.payment_source
                                , authorizeResponse.payment_source.card.attributes?.vault?.id);
                        }
                    }
                    else
                    {
                        throw new Exception($"PayPal Remote Payment Records: failed to patch order Id '{entityDetails.orderId}' for remote payment in PayPal.");
                    }

                    // Reached only on success; these values are written by the final Save below.
                    GEObject.SetValue("PaymentTypeIDUsed", paymentTypeId);
                    GEObject.SetValue("RequestedAmount", amount);
                    GEObject.SetValue("PaymentStatus", "Completed");
                }
                else
                {
                    // A record that is not pending returns SUCCESS at once and skips the final
                    // save, so the record is left unchanged.
                    return rc.ToString();
                }
            }
            catch (Exception excep)
            {
                // The error state is saved here, and the Save after the catch writes the record
                // again.
                if (GEObject != null)
                {
                    GEObject.SetValue("ErrorInfo", excep.Message);
                    GEObject.SetValue("PaymentStatus", "Error");
                    GEObject.Save(false, ref errorMessage);
                }
                ExceptionManager.Publish(excep);
                rc = ResultCodes.FAILURE;
            }

            // On success this persists the Completed status, the response and the amount fields.
            if (GEObject != null)
                GEObject.Save();
            return rc.ToString();
        }
    }
}
