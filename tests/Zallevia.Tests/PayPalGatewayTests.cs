/*
 * Exercises PayPalElectronicPayment the way the host's payment screen drives it. Each call builds
 * a gateway, configures it with a test application and loads a merchant's attributes. It then
 * calls GetAuthorization or CapturePayment and checks the outcome against the fixture PayPal
 * service's orders, authorizations, captures, refunds and vault tokens. Every test instance gets a
 * fresh AuthOnly merchant, AuthCapture merchant and person. The merchant decides whether a payment
 * is only authorized or also captured. PayPalData builds the rows these calls need, and its
 * RecordAuthorization writes what the screen keeps after approval, which later refunds, voids and
 * captures read back.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zallevia.Applications.OrderEntry.Payments;
using Zallevia.Framework.Application;
using Zallevia.PayPal;

namespace Zallevia.Tests
{
    /// <summary>The PayPal gateway plug-in as the host's payment screen calls it, against the PayPal stand-in.</summary>
    public class PayPalGatewayTests : IClassFixture<OutsideServicesFixture>
    {
        private readonly OutsideServices.PayPalService payPal;
        /// <summary>
        /// One application per test instance, shared by every gateway and entity the test loads.
        /// </summary>
        private readonly ZalleviaApplication app = TestData.NewApplication();
        private readonly long authOnlyMerchant, authCaptureMerchant, personID;

        public PayPalGatewayTests(OutsideServicesFixture fixture)
        {
            payPal = fixture.Host.PayPal;
            // The two auth types give two paths through GetAuthorization: AuthOnly leaves a
            // CREATED authorization, and AuthCapture leaves a COMPLETED capture.
            authOnlyMerchant = PayPalData.Merchant(fixture.Host, "AuthOnly");
            authCaptureMerchant = PayPalData.Merchant(fixture.Host, "AuthCapture");
            personID = PayPalData.Person();
        }

        private PayPalElectronicPayment Gateway(long merchantID)
        {
            PayPalElectronicPayment gateway = new PayPalElectronicPayment();
            // Configured with the test application first, then pointed at the merchant whose
            // USERNAME, PASSWORD and GATEWAYLOCATION attributes PayPalData.Merchant inserted.
            gateway.Config(app);
            gateway.getAndSetMerchantAttributes((int)merchantID);
            return gateway;
        }

        /// <summary>GetAuthorization as the payment screen calls it, for the payment's amount.</summary>
        private (ElectronicPaymentResults Result, PayPalElectronicPayment Gateway, PaymentsEntity Payment) Authorize(long paymentID, long merchantID,
            TenderTypes tender = TenderTypes.VISA, double? amount = null, string originalReference = "")
        {
            PayPalElectronicPayment gateway = Gateway(merchantID);
            // Loaded as an entity so the test can read back fields the gateway sets on it, such as
            // ReferenceTransactionNumber.
            PaymentsEntity payment = (PaymentsEntity)app.GetEntityObject("Payments", paymentID);
            // The authorization type follows the merchant. AmountToAuthorize defaults to the
            // payment's own amount, but callers may pass another, as the saved-method test does
            // when it charges 50 on a payment of 0.
            ElectronicPaymentResults result = gateway.GetAuthorization(new ElectronicPaymentAuthorizationParams
            {
                Payment = payment,
                TenderType = tender,
                AuthorizationType = merchantID == authCaptureMerchant ? AuthorizationTypes.AuthCapture : AuthorizationTypes.AuthOnly,
                AmountToAuthorize = amount ?? (double)payment.PaymentAmount,
                UseCVV2 = true,
                UseReferenceTransactions = true,
                OriginalProcessorRefNumber = originalReference
            });
            return (result, gateway, payment);
        }

        [Fact]
        public void GetAuthorization_AuthOnlyMerchantAuthorizesTheCard()
        {
            long orderID = PayPalData.Order(personID, 120);
            // The order and the payment are both 120, so the authorization carries the full order
            // total.
            long paymentID = PayPalData.CardPayment(personID, authOnlyMerchant, orderID, 120);

            var (result, gateway, payment) = Authorize(paymentID, authOnlyMerchant);

            Assert.Equal(ElectronicPaymentResults.Approved, result);
            // ZalleviaReferenceNumber holds the PayPal transaction ID, here an authorization; the
            // invoice ID on it is the local order ID.
            JObject authorization = payPal.Authorizations[gateway.ZalleviaReferenceNumber];
            Assert.Equal(("CREATED", "120", orderID.ToString()), ((string)authorization["status"], (string)authorization["amount"]["value"], (string)authorization["invoice_id"]));
            // The card was vaulted for the person, so the vault token is the reference and auth code.
            JObject token = payPal.VaultTokens[gateway.ReferenceNumber];
            Assert.Equal((personID.ToString(), "1111"), ((string)token["customer"]["id"], (string)token["payment_source"]["card"]["last_digits"]));
            Assert.Equal((gateway.ReferenceNumber, gateway.ReferenceNumber), (payment.GetValue("ReferenceTransactionNumber"), gateway.AuthCode));
            // ReferenceExpiration copies the 2030-12-01 card expiry that CardPayment sets by
            // default.
            Assert.Equal(new DateTime(2030, 12, 1), payment.GetValue("ReferenceExpiration"));
        }

        [Fact]
        public void GetAuthorization_AuthCaptureMerchantCapturesACompanyCard()
        {
            // The company gets email, phone and address rows because the payment below names it as
            // PaymentParty.
            long companyID = TestData.Insert("Companies", ("Name", "Engines Ltd"), ("MainEmail", "ap@engines.example"),
                ("MainPhoneID", TestData.Insert("PhoneNumbers", ("AreaCode", "617"), ("Phone", "555-0101"))), ("AddressID", PayPalData.Address()));
            long orderID = PayPalData.Order(personID, 80);
            long paymentID = PayPalData.CardPayment(personID, authCaptureMerchant, orderID, 80, ("PaymentParty", "Company"), ("CompanyID", companyID));

            var (result, gateway, _) = Authorize(paymentID, authCaptureMerchant);

            Assert.Equal(ElectronicPaymentResults.Approved, result);
            Assert.Equal(("COMPLETED", "80"), ((string)payPal.Captures[gateway.ZalleviaReferenceNumber]["status"], (string)payPal.Captures[gateway.ZalleviaReferenceNumber]["amount"]["value"]));
            // The card is vaulted under the company, using the C-prefixed customer ID that the
            // endpoint tests also use.
            Assert.Equal("C" + companyID, (string)payPal.VaultTokens[gateway.ReferenceNumber]["customer"]["id"]);
        }

        [Fact]
        public void GetAuthorization_ChargesASavedPaymentMethodThroughItsVaultID()
        {
            long orderID = PayPalData.Order(personID, 50);
            // Status 6, no order and amount 1 is the setup the next test shows creating a vault
            // token without any PayPal order.
            long savedCard = PayPalData.CardPayment(personID, authOnlyMerchant, null, 1, ("PaymentStatusID", 6));
            // Authorizing that saved card leaves its vault ID in ReferenceTransactionNumber.
            string vaultID = (string)Authorize(savedCard, authOnlyMerchant).Payment.GetValue("ReferenceTransactionNumber");
            // The new payment carries the vault ID instead of a card number, with -Ref
            // Transaction- as its account number and an amount of 0.
            long paymentID = PayPalData.CardPayment(personID, authCaptureMerchant, orderID, 0,
                ("CCAccountNumber", "-Ref Transaction-"), ("ReferenceTransactionNumber", vaultID));

            // The amount of 50 passed here, not the payment's 0, becomes the PayPal order amount
            // checked below.
            var (result, gateway, payment) = Authorize(paymentID, authCaptureMerchant, amount: 50);

            Assert.Equal(ElectronicPaymentResults.Approved, result);
            // Finds the one order whose first capture has the returned ID; the ?. operators skip
            // orders that have no captures.
            JObject order = payPal.Orders.Values.Single(o => (string)o["purchase_units"][0]["payments"]?["captures"]?[0]?["id"] == gateway.ZalleviaReferenceNumber);
            Assert.Equal(("50", vaultID), ((string)order["purchase_units"][0]["amount"]["value"], payment.GetValue("ReferenceTransactionNumber")));
            Assert.Equal(vaultID, gateway.ReferenceNumber);
        }

        [Fact]
        public void GetAuthorization_OfASavedCardWithoutChargeCreatesAVaultToken()
        {
            long paymentID = PayPalData.CardPayment(personID, authOnlyMerchant, null, 1, ("PaymentStatusID", 6));
            // The order count before the call, to show that vaulting creates no order.
            int orders = payPal.Orders.Count;

            var (result, gateway, payment) = Authorize(paymentID, authOnlyMerchant);

            Assert.Equal(ElectronicPaymentResults.Approved, result);
            string vaultID = (string)payment.GetValue("ReferenceTransactionNumber");
            Assert.Equal((personID.ToString(), vaultID), ((string)payPal.VaultTokens[vaultID]["customer"]["id"], gateway.ReferenceNumber));
            // An unchanged count means the token was created without a PayPal order.
            Assert.Equal(orders, payPal.Orders.Count);

            int tokens = payPal.VaultTokens.Count;
            // The same setup with amount 0 is still approved but adds no vault token, as the
            // unchanged count shows.
            long zeroID = PayPalData.CardPayment(personID, authOnlyMerchant, null, 0, ("PaymentStatusID", 6));
            Assert.Equal(ElectronicPaymentResults.Approved, Authorize(zeroID, authOnlyMerchant).Result);
            Assert.Equal(tokens, payPal.VaultTokens.Count);
        }

        /// <summary>A credit order for the original order, paid back by a negative payment.</summary>
        private long Credit(long originalOrderID, decimal amount)
        {
            // The credit order has the negative amount and points at the original through
            // OriginalOrderID. The payment always uses the AuthOnly merchant and the -Ref
            // Transaction- account number, so the original transaction has to be found through the
            // order link.
            long creditOrderID = PayPalData.Order(personID, -amount, ("OriginalOrderID", originalOrderID));
            return PayPalData.CardPayment(personID, authOnlyMerchant, creditOrderID, -amount, ("CCAccountNumber", "-Ref Transaction-"));
        }

        [Fact]
        public void GetAuthorization_OfANegativeAmountRefundsTheCaptureOrVoidsTheAuthorization()
        {
            long capturedOrderID = PayPalData.Order(personID, 120);
            long capturedPaymentID = PayPalData.CardPayment(personID, authCaptureMerchant, capturedOrderID, 120);
            string captureID = Authorize(capturedPaymentID, authCaptureMerchant).Gateway.ZalleviaReferenceNumber;
            // Records the capture the way the screen would, so the credit can find it.
            PayPalData.RecordAuthorization(capturedPaymentID, "Capture", captureID);

            // A negative amount against a captured original becomes a refund of the full 120.00 on
            // that capture, and the refund's ID comes back in ReferenceNumber.
            var (refunded, refundGateway, _) = Authorize(Credit(capturedOrderID, 120), authOnlyMerchant);

            Assert.Equal(ElectronicPaymentResults.Approved, refunded);
            JObject refund = payPal.Refunds[refundGateway.ReferenceNumber];
            Assert.Equal((captureID, "120.00"), ((string)refund["capture_id"], (string)refund["amount"]["value"]));

            long authorizedOrderID = PayPalData.Order(personID, 60);
            long authorizedPaymentID = PayPalData.CardPayment(personID, authOnlyMerchant, authorizedOrderID, 60);
            string authorizationID = Authorize(authorizedPaymentID, authOnlyMerchant).Gateway.ZalleviaReferenceNumber;
            PayPalData.RecordAuthorization(authorizedPaymentID, "Authorization", authorizationID);

            var (voided, voidGateway, _) = Authorize(Credit(authorizedOrderID, 60), authOnlyMerchant);

            // When the original was only an authorization, the result is a void instead, and
            // ReferenceNumber is the voided authorization's ID.
            Assert.Equal((ElectronicPaymentResults.Approved, authorizationID), (voided, voidGateway.ReferenceNumber));
            Assert.Equal("VOIDED", (string)payPal.Authorizations[authorizationID]["status"]);

            // The screen may name the original capture itself: it is refunded, not voided.
            long namedOrderID = PayPalData.Order(personID, 30);
            // The original is paid through the AuthCapture merchant, so the ID returned below is a
            // capture.
            long namedPaymentID = PayPalData.CardPayment(personID, authCaptureMerchant, namedOrderID, 30);
            string namedCaptureID = Authorize(namedPaymentID, authCaptureMerchant).Gateway.ZalleviaReferenceNumber;
            PayPalData.RecordAuthorization(namedPaymentID, "Capture", namedCaptureID);
            // originalReference fills OriginalProcessorRefNumber, naming the capture directly.
            var (named, namedGateway, _) = Authorize(Credit(namedOrderID, 30), authOnlyMerchant, originalReference: namedCaptureID);
            Assert.Equal(ElectronicPaymentResults.Approved, named);
            Assert.Equal(namedCaptureID, (string)payPal.Refunds[namedGateway.ReferenceNumber]["capture_id"]);
        }

        [Fact]
        public void GetAuthorization_ErrorPaths()
        {
            long orderID = PayPalData.Order(personID, 10);
            // A zero amount on an order payment fails with a fixed message.
            long zero = PayPalData.CardPayment(personID, authOnlyMerchant, orderID, 0);
            var (zeroResult, zeroGateway, _) = Authorize(zero, authOnlyMerchant);
            Assert.Equal((ElectronicPaymentResults.Failed, "Invalid payment amount."), (zeroResult, zeroGateway.Message));

            // Reuses the zero payment but passes an amount of 10, so only the tender type causes
            // these two failures.
            var (cash, cashGateway, _) = Authorize(zero, authOnlyMerchant, TenderTypes.Cash, 10);
            Assert.Equal(ElectronicPaymentResults.Failed, cash);
            Assert.StartsWith("Tender Type of 'CASH' is not implemented", cashGateway.Message);
            var (purchasingCard, purchasingGateway, _) = Authorize(zero, authOnlyMerchant, TenderTypes.PurchasingCard, 10);
            Assert.Equal(ElectronicPaymentResults.Failed, purchasingCard);
            Assert.StartsWith("Tender Type of 'PurchasingCard' is not implemented", purchasingGateway.Message);

            // The service rejects this card number, and a processor rejection gives Error, not
            // Failed.
            long declined = PayPalData.CardPayment(personID, authOnlyMerchant, orderID, 10, ("CCAccountNumber", "4111111111111112"));
            var (declinedResult, declinedGateway, _) = Authorize(declined, authOnlyMerchant);
            Assert.Equal(ElectronicPaymentResults.Error, declinedResult);
            // The message starts with the PayPal error name and includes the issue and the
            // offending field.
            Assert.StartsWith("PayPal Rest: UNPROCESSABLE_ENTITY: ", declinedGateway.Message);
            Assert.Contains("CARD_NUMBER_INVALID - Field: /payment_source/card/number", declinedGateway.Message);

            // Cards in this set make the service ask for payer action, which the gateway answers
            // with Error and no transaction ID.
            payPal.CardsNeedingPayerAction.Add("4000000000003220");
            long challenged = PayPalData.CardPayment(personID, authOnlyMerchant, orderID, 10, ("CCAccountNumber", "4000000000003220"));
            var (challengedResult, challengedGateway, _) = Authorize(challenged, authOnlyMerchant);
            Assert.Equal((ElectronicPaymentResults.Error, string.Empty), (challengedResult, challengedGateway.ZalleviaReferenceNumber));
        }

        [Fact]
        public void CapturePayment_CapturesAnAuthorizationAndReauthorizesAnExpiredOne()
        {
            // Creates and authorizes a 40 payment, records it as the screen would, and returns the
            // authorization ID.
            string Authorized()
            {
                long paymentID = PayPalData.CardPayment(personID, authOnlyMerchant, PayPalData.Order(personID, 40), 40);
                string authorizationID = Authorize(paymentID, authOnlyMerchant).Gateway.ZalleviaReferenceNumber;
                PayPalData.RecordAuthorization(paymentID, "Authorization", authorizationID);
                return authorizationID;
            }
            (ElectronicPaymentResults, string) Capture(string processorRefNumber)
            {
                // CapturePayment returns the capture ID through both ref outputs, which must
                // match.
                string authCode = string.Empty, resultRefNum = string.Empty;
                ElectronicPaymentResults result = Gateway(authOnlyMerchant).CapturePayment(new ElectronicPaymentCaptureParams
                {
                    OriginalReferenceNumber = processorRefNumber, TenderType = TenderTypes.VISA, NewCaptureAmount = 40
                }, ref authCode, ref resultRefNum);
                Assert.Equal(resultRefNum, authCode);
                return (result, resultRefNum);
            }

            string authorizationID = Authorized();
            var (result, captureID) = Capture(authorizationID);
            Assert.Equal(ElectronicPaymentResults.Approved, result);
            Assert.Equal(("COMPLETED", "CAPTURED"), ((string)payPal.Captures[captureID]["status"], (string)payPal.Authorizations[authorizationID]["status"]));

            TimeSpan lifetime = payPal.AuthorizationLifetime;
            // A negative lifetime makes the next authorization expired from the moment it is
            // created.
            payPal.AuthorizationLifetime = TimeSpan.FromMinutes(-1);
            string expiredID = Authorized();
            // Restored before the capture so the reauthorization gets a normal, future expiry.
            payPal.AuthorizationLifetime = lifetime;
            var (reauthorized, reauthorizedCaptureID) = Capture(expiredID);
            Assert.Equal(ElectronicPaymentResults.Approved, reauthorized);
            // The same authorization ID now has a future expiry and CAPTURED status, so the
            // capture went through a renewed authorization.
            Assert.True((DateTime)payPal.Authorizations[expiredID]["expiration_time"] > DateTime.UtcNow);
            Assert.Equal("CAPTURED", (string)payPal.Authorizations[expiredID]["status"]);
            Assert.True(payPal.Captures.ContainsKey(reauthorizedCaptureID));
        }
    }

    /// <summary>Merchant accounts, people, orders and card payments for the PayPal tests.</summary>
    public static class PayPalData
    {
        /// <summary>
        /// When merchantID is given, the row is inserted under that ID and that ID is returned;
        /// otherwise the inserted ID is used.
        /// </summary>
        public static long Merchant(OutsideServices.OutsideServicesHost host, string authType, long? merchantID = null)
        {
            long insertedID = TestData.Insert("MerchantAccounts", ("ID", merchantID), ("Name", "PayPal " + authType), ("AuthType", authType));
            long id = merchantID ?? insertedID;
            // Points the account at the fixture service's credentials and at the host's /paypal
            // path, with logging off.
            foreach (var (name, value) in new[] { ("USERNAME", host.PayPal.ClientId), ("PASSWORD", host.PayPal.Secret), ("GATEWAYLOCATION", host.BaseUrl + "/paypal"), ("ISLOGGING", "false") })
                TestData.Insert("MerchantAccountAttributes", ("MerchantAccountID", id), ("Attribute", name), ("Value", value));
            // Visa is inserted before MasterCard; CardPayment takes the merchant's lowest payment
            // type ID.
            foreach (var (name, cardType) in new[] { ("Visa", 1), ("MasterCard", 2) })
                TestData.Insert("PaymentTypes", ("Name", name), ("CreditCardTypeID", cardType), ("CurrencyTypeID", 1), ("MerchantAccountID", id));
            return id;
        }

        public static long Address() => TestData.Insert("Addresses", ("Line1", "12 St James Square"), ("City", "Boston"), ("StateProvince", "MA"), ("PostalCode", "02116"), ("CountryCodeID", 1));

        /// <summary>
        /// Each call also inserts a new home address for the person.
        /// </summary>
        public static long Person() => TestData.Insert("Persons", ("FirstName", "Ada"), ("Email1", "ada@example.org"), ("PhoneAreaCode", "617"), ("Phone", "555-0100"),
            ("HomeAddressID", Address()));

        public static long Order(long personID, decimal amount, params (string, object)[] values)
        {
            // Bill-to and ship-to are the same person. Extra values are appended rather than
            // merged, so they must not repeat these three columns.
            long orderID = TestData.Insert("Orders", new[] { ("BillToID", (object)personID), ("ShipToID", personID), ("CurrencyTypeID", 1) }.Concat(values).ToArray());
            // A single line whose price and extended total are both the amount; a negative amount
            // makes a credit order.
            TestData.Insert("OrderDetail", ("OrderID", orderID), ("ProductID", 1), ("Price", amount), ("Extended", amount));
            return orderID;
        }

        /// <summary>A Visa card payment of the merchant's first payment type, applied to the order when one is given.</summary>
        public static long CardPayment(long personID, long merchantID, long? orderID, decimal amount, params (string, object)[] values)
        {
            // MIN(ID) picks the merchant's lowest payment type.
            long paymentTypeID = Convert.ToInt64(TestData.Rows("SELECT MIN(ID) AS ID FROM PaymentTypes WHERE MerchantAccountID = @p0", merchantID).Single()["ID"]);
            var fields = new[] { ("PersonID", (object)personID), ("PaymentTypeID", paymentTypeID), ("CurrencyTypeID", 1), ("PaymentAmount", amount),
                ("CCAccountNumber", "4111111111111111"), ("CCExpireDate", new DateTime(2030, 12, 1)), ("CCSecurityNumber", "123") }.ToList();
            // Each override first removes the default for the same column, so every column is
            // inserted once; columns without a default are just added.
            foreach (var value in values)
            {
                fields.RemoveAll(f => f.Item1 == value.Item1);
                fields.Add(value);
            }
            long paymentID = TestData.Insert("Payments", fields.ToArray());
            // Without an order the payment stands alone, which the saved-card setups rely on.
            if (orderID.HasValue)
                TestData.Insert("PaymentDetail", ("PaymentID", paymentID), ("OrderID", orderID.Value), ("Amount", amount));
            return paymentID;
        }

        /// <summary>What the payment screen records of an approved answer.</summary>
        public static void RecordAuthorization(long paymentID, string type, string transactionID) =>
            TestData.Insert("PaymentAuthorizations", ("PaymentID", paymentID), ("Sequence", Convert.ToInt32(TestData.Rows("SELECT COALESCE(MAX(Sequence), 0) + 1 AS S FROM PaymentAuthorizations").Single()["S"])),
                ("AuthorizationType", type), ("ProcessorRefNumber", transactionID), ("ReferenceNumber", transactionID));
    }
}
