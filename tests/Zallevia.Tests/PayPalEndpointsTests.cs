/*
 * Drives the PayPal web endpoints directly through PayPalEndpoints.ProcessRequest, then checks the
 * result in two places: the database through TestData, and the in-memory orders, authorizations,
 * captures and vault tokens of the fixture's PayPal service. The helpers build requests the way a
 * browser checkout would. They create a PayPal order and confirm a card on it. For remote payments
 * they also insert a local order whose PONumber is the PayPal order ID, so the processors can find
 * it. The process-flow tests then run RemotePaymentProcessorPC, WebhookProcessorPC and
 * IICMapOrderAddressToGE over rows the endpoints wrote, so each depends on the endpoint call made
 * before it.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zallevia.Applications.OrderEntry;
using Zallevia.PayPal.Endpoint;
using Zallevia.PayPal.ProcessFlows;
using Zallevia.Services.Framework.Endpoints;

namespace Zallevia.Tests
{
    /// <summary>
    /// The PayPal web endpoints, webhook and remote payment processing and the order address
    /// mapping, for the merchant account the test configuration names, against the PayPal stand-in.
    /// </summary>
    public class PayPalEndpointsTests : IClassFixture<OutsideServicesFixture>
    {
        private readonly OutsideServices.PayPalService payPal;
        /// <summary>
        /// This ID is read from app settings rather than inserted fresh, because the endpoints
        /// serve the merchant account the configuration names. The constructor therefore deletes
        /// and recreates rows under this fixed ID.
        /// </summary>
        private readonly long merchantID = long.Parse(ConfigurationManager.AppSettings["Zallevia.PayPal.MerchantAccountID"]);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own person. That is why
        /// exact counts, such as the single saved token in SaveGetAndDeleteTokens, hold.
        /// </summary>
        private readonly long personID = PayPalData.Person();
        /// <summary>
        /// The closing brace is left off so callers can finish the card object. Confirm appends
        /// attributes inside it, and the paypalsavetoken bodies close it with a plain brace.
        /// </summary>
        private const string Card = "{\"number\":\"4111111111111111\",\"expiry\":\"2030-12\",\"security_code\":\"123\"";

        public PayPalEndpointsTests(OutsideServicesFixture fixture)
        {
            payPal = fixture.Host.PayPal;
            // Removes rows an earlier test left under the fixed ID, taking rows that point at the
            // account first and the MerchantAccounts row last. This lets the insert below reuse
            // the same ID.
            foreach (string table in new[] { "MerchantAccountAttributes WHERE MerchantAccountID", "PaymentTypes WHERE MerchantAccountID", "MerchantAccounts WHERE ID" })
                TestData.Data.ExecuteNonQueryParametrized("DELETE FROM " + table + " = @p0", CommandType.Text, TestData.Data.GetDataParameter("@p0", merchantID));
            // Rebuilds the account as AuthOnly; PayPalToken_GivesAClientToken checks that this
            // surfaces as auth_type AUTHORIZE.
            PayPalData.Merchant(fixture.Host, "AuthOnly", merchantID);
        }

        /// <summary>Routes one web request to the endpoints as the host does.</summary>
        private static (ServiceResponse.ResponseStatusCode Status, JObject Body) Call(string action, string body, params (string Name, string Value)[] headers)
        {
            // The action is handed to ProcessRequest through ControllerName, and the body is sent
            // as plain string content.
            ServiceRequestContext context = new ServiceRequestContext { ControllerName = action, Content = new StringContent(body) };
            // Each header becomes a one-element array, and a repeated name overwrites the earlier
            // value.
            foreach (var header in headers)
                context.Headers[header.Name] = new[] { header.Value };
            ServiceResponse response = new PayPalEndpoints().ProcessRequest(context);
            // Every answer body is parsed as a JSON object, so this helper throws for any action
            // whose response is not JSON.
            return (response.StatusCode, JObject.Parse(response.Content.ReadAsString()));
        }

        /// <summary>
        /// Checks both the Ok status code and the body status "success", then returns the body for
        /// further reads. Error answers carry status "failure" and an error field instead, as
        /// AMissingHeader shows.
        /// </summary>
        private static JObject Success((ServiceResponse.ResponseStatusCode Status, JObject Body) answer)
        {
            Assert.Equal(ServiceResponse.ResponseStatusCode.Ok, answer.Status);
            Assert.Equal("success", (string)answer.Body["status"]);
            return answer.Body;
        }

        /// <summary>
        /// Sends a single USD purchase unit. The intent is AUTHORIZE or CAPTURE, and the amount
        /// defaults to 120.00, which RemotePayment pairs with its 120 local order.
        /// </summary>
        private static JObject CreateOrder(string intent, string amount = "120.00") => Success(Call("paypalcreateorder",
            "{\"intent\":\"" + intent + "\",\"purchase_units\":[{\"reference_id\":\"default\",\"amount\":{\"currency_code\":\"USD\",\"value\":\"" + amount + "\"}}]}"));

        /// <summary>
        /// The PayPal order ID travels in the id header. The body adds customer and vault
        /// attributes inside the open card object, so the card is vaulted under personID once the
        /// order is approved.
        /// </summary>
        private JObject Confirm(string orderID) => Success(Call("paypalconfirmpaymentsource",
            "{\"payment_source\":{\"card\":" + Card + ",\"attributes\":{\"customer\":{\"id\":\"" + personID + "\"},\"vault\":{\"store_in_vault\":\"ON_SUCCESS\"}}}}}", ("id", orderID)));

        [Fact]
        public void Webhook_StoresTheNotificationWithItsHeaders()
        {
            // A fresh GUID makes the payload unique, so the RawData lookup below finds exactly
            // this row.
            string payload = "{\"event_type\":\"PAYMENT.CAPTURE.COMPLETED\",\"id\":\"" + Guid.NewGuid() + "\"}";

            Success(Call("webhook", payload, ("PayPal-Transmission-Id", "t-1")));

            DataRow record = TestData.Rows("SELECT * FROM WebhookResponses WHERE RawData = @p0", payload).Single();
            Assert.Equal("PayPal REST API", record["System"]);
            // Headers are stored as JSON with an array per name, hence the [0].
            Assert.Equal("t-1", (string)JObject.Parse((string)record["Headers"])["PayPal-Transmission-Id"][0]);
        }

        [Fact]
        public void PayPalToken_GivesAClientTokenWithTheMerchantsClientIDAndAuthType()
        {
            JObject token = (JObject)Success(Call("paypaltoken", "{\"customer_id\":\"" + personID + "\"}"))["token"];

            Assert.False(string.IsNullOrEmpty((string)token["client_token"]));
            // client_id must equal the service's ClientId because PayPalData.Merchant stored it as
            // the account's USERNAME attribute.
            Assert.Equal((payPal.ClientId, "AUTHORIZE"), ((string)token["client_id"], (string)token["auth_type"]));
        }

        [Fact]
        public void CreateOrderAndConfirmPaymentSource_ApproveTheOrderWithAVaultedCard()
        {
            JObject created = (JObject)CreateOrder("AUTHORIZE")["response"];
            // Reads the service's own copy of the order, which shows the endpoint created it there
            // and did not just return a response.
            Assert.Equal("CREATED", (string)payPal.Orders[(string)created["id"]]["status"]);

            JObject confirmed = (JObject)Confirm((string)created["id"])["response"];

            Assert.Equal(("APPROVED", "VISA"), ((string)confirmed["status"], (string)confirmed["payment_source"]["card"]["brand"]));
            // The vault ID returned in the card attributes must exist in the service's vault under
            // the customer ID that Confirm sent.
            Assert.Equal(personID.ToString(), (string)payPal.VaultTokens[(string)confirmed["payment_source"]["card"]["attributes"]["vault"]["id"]]["customer"]["id"]);
        }

        [Fact]
        public void AuthorizeOrderAndCaptureOrder_CompleteAnApprovedOrder()
        {
            // Uses two separate orders, one per intent. Each is confirmed first so it has an
            // approved card before being authorized or captured.
            string authorizeID = (string)CreateOrder("AUTHORIZE")["response"]["id"];
            Confirm(authorizeID);
            string captureID = (string)CreateOrder("CAPTURE", "45.00")["response"]["id"];
            Confirm(captureID);

            JObject authorized = (JObject)Success(Call("paypalauthorizeorder", "{}", ("id", authorizeID)))["response"];
            JObject captured = (JObject)Success(Call("paypalcaptureorder", "{}", ("id", captureID)))["response"];

            // The authorization is left in CREATED state, and the capture keeps the 45.00 given at
            // creation rather than the 120.00 default.
            Assert.Equal("CREATED", (string)payPal.Authorizations[(string)authorized["purchase_units"][0]["payments"]["authorizations"][0]["id"]]["status"]);
            Assert.Equal("45.00", (string)payPal.Captures[(string)captured["purchase_units"][0]["payments"]["captures"][0]["id"]]["amount"]["value"]);
        }

        [Fact]
        public void SaveGetAndDeleteTokens_KeepTheVaultAndTheSavedPaymentMethodsInStep()
        {
            string customerID = personID.ToString();
            // A person's customer ID is the plain number; companies use a C prefix, as the second
            // half of this test shows.
            JObject saved = (JObject)Success(Call("paypalsavetoken", "{\"payment_source\":{\"card\":" + Card + "},\"customer\":{\"id\":\"" + customerID + "\"}}}"))["new_token"];
            string tokenID = (string)saved["id"];
            Assert.Equal(customerID, (string)payPal.VaultTokens[tokenID]["customer"]["id"]);

            // The customer ID is sent as a header with an empty body. Because the person is new to
            // this test, exactly one token is expected.
            JArray tokens = (JArray)Success(Call("paypalgetsavedtokens", string.Empty, ("customer_id", customerID)))["tokens"]["payment_tokens"];
            Assert.Equal(tokenID, (string)tokens.Single()["id"]);

            // Inserted directly so the delete has a local saved method to remove along with the
            // vault token.
            TestData.Insert("PersonSavedPaymentMethods", ("PersonID", personID), ("ReferenceTransactionNumber", tokenID));
            Success(Call("paypaldeletetoken", string.Empty, ("token_id", tokenID), ("customer_id", customerID)));
            Assert.False(payPal.VaultTokens.ContainsKey(tokenID));
            Assert.Empty(TestData.Rows("SELECT ID FROM PersonSavedPaymentMethods WHERE PersonID = @p0", personID));

            long companyID = TestData.Insert("Companies", ("Name", "Engines Ltd"));
            // With the C prefix the same endpoints serve a company, and the delete then clears
            // CompanySavedPaymentMethods instead of the person table.
            string companyToken = (string)Success(Call("paypalsavetoken", "{\"payment_source\":{\"card\":" + Card + "},\"customer\":{\"id\":\"C" + companyID + "\"}}}"))["new_token"]["id"];
            TestData.Insert("CompanySavedPaymentMethods", ("CompanyID", companyID), ("ReferenceTransactionNumber", companyToken));
            Success(Call("paypaldeletetoken", string.Empty, ("token_id", companyToken), ("customer_id", "C" + companyID)));
            Assert.Empty(TestData.Rows("SELECT ID FROM CompanySavedPaymentMethods WHERE CompanyID = @p0", companyID));
        }

        [Fact]
        public void AMissingHeader_AnswersBadRequestWithTheError()
        {
            // Leaves out token_id and sends only customer_id.
            var (status, body) = Call("paypaldeletetoken", string.Empty, ("customer_id", "1"));

            Assert.Equal(ServiceResponse.ResponseStatusCode.BadRequest, status);
            Assert.Equal(("failure", "Missing header 'token_id'"), ((string)body["status"], (string)body["error"]));
        }

        /// <summary>A web checkout: the PayPal order, its card, the local order it pays (by PO number) and the remote payment record.</summary>
        private (long RecordID, long OrderID, string PayPalOrderID) RemotePayment(string intent)
        {
            // The whole create answer, status and all, is reused below as the remote payment
            // request body and as the key for finding its record.
            JObject created = CreateOrder(intent);
            string payPalOrderID = (string)created["response"]["id"];
            Confirm(payPalOrderID);
            // PONumber holds the PayPal order ID, and that link is how RemotePaymentProcessorPC
            // ties the payment to this local order. Without it the processor fails, as the test
            // after this one shows.
            long orderID = PayPalData.Order(personID, 120, ("PONumber", payPalOrderID));
            // record_id and entity_id name what asked for the payment (the person, under entity
            // 42), and save=true asks for the card to be kept for future use.
            Success(Call("createremotepayment", created.ToString(), ("record_id", personID.ToString()), ("entity_id", "42"), ("save", "true")));
            DataRow record = TestData.Rows("SELECT * FROM RemotePaymentRecords WHERE RawRequest = @p0", created.ToString()).Single();
            // MerchantAccountID comes out as the configured merchantID even though no header names
            // an account.
            Assert.Equal(("42", personID.ToString(), merchantID, true), (record["EntityIDRequestedPayment"].ToString(), record["EntityRecordIDRequestedPayment"], record["MerchantAccountID"], record["IsSaveForFutureUseChecked"]));
            return (Convert.ToInt64(record["ID"]), orderID, payPalOrderID);
        }

        [Theory]
        [InlineData("AUTHORIZE")]
        [InlineData("CAPTURE")]
        public void RemotePaymentProcessorPC_PaysTheOrderWithTheApprovedCard(string intent)
        {
            var (recordID, orderID, payPalOrderID) = RemotePayment(intent);

            // The processor receives the record entity under the name GEObject and returns its
            // result as a string.
            Assert.Equal("SUCCESS", TestData.Run(new RemotePaymentProcessorPC(), ("GEObject", TestData.Entity("Remote Payment Records", recordID))));

            DataRow record = TestData.Row("RemotePaymentRecords", recordID);
            // Looks up the merchant's Visa payment type by name, since its ID differs from run to
            // run.
            long visaTypeID = Convert.ToInt64(TestData.Rows("SELECT ID FROM PaymentTypes WHERE MerchantAccountID = @p0 AND Name = 'Visa'", merchantID).Single()["ID"]);
            Assert.Equal(("Completed", visaTypeID, 120m), (record["PaymentStatus"], record["PaymentTypeIDUsed"], record["RequestedAmount"]));
            DataRow line = TestData.Rows("SELECT * FROM PaymentDetail WHERE OrderID = @p0", orderID).Single();
            DataRow payment = TestData.Row("Payments", Convert.ToInt64(line["PaymentID"]));
            // The payment's ReferenceTransactionNumber is the PayPal transaction the processor
            // created.
            string transactionID = (string)payment["ReferenceTransactionNumber"];
            // With AUTHORIZE that reference is an authorization ID and with CAPTURE a capture ID,
            // so it is looked for in the matching collection.
            Assert.True(intent == "AUTHORIZE" ? payPal.Authorizations.ContainsKey(transactionID) : payPal.Captures.ContainsKey(transactionID));
            // The local order ID was patched onto the PayPal order as its invoice ID.
            Assert.Equal((120m, "XXXX1111", orderID.ToString()), (payment["PaymentAmount"], payment["CCPartial"], (string)payPal.Orders[payPalOrderID]["purchase_units"][0]["invoice_id"]));
            // The save=true header in RemotePayment leads to exactly one saved Visa method for the
            // person.
            Assert.Single(TestData.Rows("SELECT ID FROM PersonSavedPaymentMethods WHERE PersonID = @p0 AND PaymentTypeID = @p1", personID, visaTypeID));
        }

        [Fact]
        public void RemotePaymentProcessorPC_EndsInErrorWithoutAnOrderForThePONumber()
        {
            JObject created = CreateOrder("AUTHORIZE");
            // The order is neither confirmed nor backed by a local order with this PONumber.
            Success(Call("createremotepayment", created.ToString(), ("record_id", personID.ToString()), ("entity_id", "42")));
            long recordID = Convert.ToInt64(TestData.Rows("SELECT ID FROM RemotePaymentRecords WHERE RawRequest = @p0", created.ToString()).Single()["ID"]);

            Assert.Equal("FAILURE", TestData.Run(new RemotePaymentProcessorPC(), ("GEObject", TestData.Entity("Remote Payment Records", recordID))));

            DataRow record = TestData.Row("RemotePaymentRecords", recordID);
            Assert.Equal("Error", record["PaymentStatus"]);
            // The error names the PayPal order ID it tried to match as a PONum.
            Assert.Contains("unable to find an order id with PONum '" + created["response"]["id"] + "'", (string)record["ErrorInfo"]);
        }

        /// <summary>
        /// Posts a payload with no headers and returns the stored row's ID. Callers keep payloads
        /// unique so that Single holds.
        /// </summary>
        private long Webhook(string payload)
        {
            Success(Call("webhook", payload));
            return Convert.ToInt64(TestData.Rows("SELECT ID FROM WebhookResponses WHERE RawData = @p0", payload).Single()["ID"]);
        }

        [Fact]
        public void WebhookProcessorPC_SavesTheVaultedCardOnThePersonOrTheCompany()
        {
            string payPalOrderID = (string)CreateOrder("AUTHORIZE")["response"]["id"];
            // Gives the order_id in the events' metadata a matching local order through PONumber.
            PayPalData.Order(personID, 10, ("PONumber", payPalOrderID));
            long companyID = TestData.Insert("Companies", ("Name", "Webhook Ltd"));
            // Builds a VAULT.PAYMENT-TOKEN.CREATED event. customerID picks the owner: a plain
            // number for a person, or C plus the ID for a company. The token ID is unique per
            // owner.
            string Event(string customerID, string token) => "{\"event_type\":\"VAULT.PAYMENT-TOKEN.CREATED\",\"resource\":{\"id\":\"" + token + "\",\"customer\":{\"id\":\"" + customerID +
                "\"},\"payment_source\":{\"card\":{\"brand\":\"MASTERCARD\",\"last_digits\":\"4444\",\"expiry\":\"2031-06\"}},\"metadata\":{\"order_id\":\"" + payPalOrderID + "\"}}}";
            long personHook = Webhook(Event(personID.ToString(), "VT-P-" + personID));
            long companyHook = Webhook(Event("C" + companyID, "VT-C-" + companyID));

            Assert.Equal("SUCCESS", TestData.Run(new WebhookProcessorPC(), ("GEObject", TestData.Entity("WebhookResponses", personHook))));
            Assert.Equal("SUCCESS", TestData.Run(new WebhookProcessorPC(), ("GEObject", TestData.Entity("WebhookResponses", companyHook))));

            // This is the MasterCard type from PayPalData.Merchant, matching the brand in the
            // event.
            long masterCardTypeID = Convert.ToInt64(TestData.Rows("SELECT ID FROM PaymentTypes WHERE MerchantAccountID = @p0 AND Name = 'MasterCard'", merchantID).Single()["ID"]);
            DataRow spm = TestData.Rows("SELECT * FROM PersonSavedPaymentMethods WHERE PersonID = @p0", personID).Single();
            // The saved method keeps the token as its reference and stores the last four digits
            // behind ten x's. The expiry 2031-06 is read as the first day of that month.
            Assert.Equal(("VT-P-" + personID, masterCardTypeID, "xxxxxxxxxx4444", new DateTime(2031, 6, 1)), (spm["ReferenceTransactionNumber"], spm["PaymentTypeID"], spm["CCPartial"], spm["CCExpireDate"]));
            Assert.Equal("VT-C-" + companyID, TestData.Rows("SELECT * FROM CompanySavedPaymentMethods WHERE CompanyID = @p0", companyID).Single()["ReferenceTransactionNumber"]);
            DataRow hook = TestData.Row("WebhookResponses", personHook);
            // The webhook row is marked completed with its event type and a log naming the owner
            // table and ID.
            Assert.Equal(("VAULT.PAYMENT-TOKEN.CREATED", true, "New SPM created for Persons with ID " + personID), (hook["Type"], hook["Completed"], hook["Log"]));
        }

        [Fact]
        public void WebhookProcessorPC_FailsWithoutAnEventTypeOrAResource()
        {
            // This payload has no event_type at all.
            long noEvent = Webhook("{\"resource\":{\"id\":\"" + Guid.NewGuid() + "\"}}");
            // This payload has an event type but no resource.
            long noResource = Webhook("{\"event_type\":\"VAULT.PAYMENT-TOKEN.CREATED\",\"id\":\"" + Guid.NewGuid() + "\"}");

            Assert.Equal("FAILURE", TestData.Run(new WebhookProcessorPC(), ("GEObject", TestData.Entity("WebhookResponses", noEvent))));
            Assert.Equal("FAILURE", TestData.Run(new WebhookProcessorPC(), ("GEObject", TestData.Entity("WebhookResponses", noResource))));

            // The missing event type leaves the row not completed, with a log naming the webhook
            // row ID.
            Assert.Equal((false, "PayPal Webhook: response or event_type is null for webhook id " + noEvent + "."),
                (TestData.Row("WebhookResponses", noEvent)["Completed"], TestData.Row("WebhookResponses", noEvent)["Log"]));
            Assert.Equal("PayPal Webhook: resource is not defined for webhook id " + noResource + ".", TestData.Row("WebhookResponses", noResource)["Log"]);
        }

        /// <summary>
        /// Passed to IICMapOrderAddressToGE as clientInput; Country holds a country name, which the
        /// mapper resolves to a code.
        /// </summary>
        public class WebAddress
        {
            public string Line1 { get; set; }
            public string City { get; set; }
            public string StateProvince { get; set; }
            public string PostalCode { get; set; }
            public string Country { get; set; }
        }

        [Fact]
        public void IICMapOrderAddressToGE_MapsTheAddressOntoTheOrderByPrefix()
        {
            long orderID = PayPalData.Order(personID, 30);
            // Quantity 2 with Extended zeroed makes the recalculation visible: after mapping,
            // SubTotal reads 60, the 30 price times quantity 2.
            TestData.Data.ExecuteNonQueryParametrized("UPDATE OrderDetail SET Quantity = 2, Extended = 0 WHERE OrderID = @p0", CommandType.Text, TestData.Data.GetDataParameter("@p0", orderID));
            OrdersEntity order = (OrdersEntity)TestData.Entity("Orders", orderID);
            WebAddress address = new WebAddress { Line1 = "1 Main St", City = "Cambridge", StateProvince = "MA", PostalCode = "02139", Country = "Canada" };

            // addressPrefix chooses which set of order fields, ShipTo or BillTo, receives the
            // address.
            Assert.Equal("SUCCESS", TestData.Run(new IICMapOrderAddressToGE(), ("GE", order), ("addressPrefix", "shipto"), ("clientInput", address)));

            // A new Addresses row is linked through ShipToAddressID, and the name Canada resolves
            // to CountryCodeID 2 in the test data.
            DataRow saved = TestData.Row("Addresses", Convert.ToInt64(order.GetValue("ShipToAddressID")));
            Assert.Equal(("1 Main St", "Cambridge", "02139", 2L), (saved["Line1"], saved["City"], saved["PostalCode"], saved["CountryCodeID"]));
            Assert.Equal(("1 Main St", "Cambridge", "MA", "02139", 2), (order.ShipToAddrLine1, order.ShipToCity, order.ShipToState, order.ShipToZipCode, order.ShipToCountryCodeID));
            Assert.Equal(60m, order.GetValue("SubTotal"));
            // Fields under the other prefix stay empty.
            Assert.Equal(string.Empty, order.BillToAddrLine1);

            // Loaded again from the database, so this entity starts without the ShipTo values set
            // on the first one.
            OrdersEntity billed = (OrdersEntity)TestData.Entity("Orders", orderID);
            TestData.Run(new IICMapOrderAddressToGE(), ("GE", billed), ("addressPrefix", "billto"), ("clientInput", address));
            Assert.Equal(("1 Main St", 2, string.Empty), (billed.BillToAddrLine1, billed.BillToCountryCodeID, billed.ShipToCity));
            // The reloaded order has no ShipToAddressID, so the first run's link existed only on
            // that entity, while its Addresses row was stored. The billto run then links a
            // separate address row.
            Assert.Equal((DBNull.Value, "1 Main St"), (billed.GetValue("ShipToAddressID"), TestData.Row("Addresses", Convert.ToInt64(billed.GetValue("BillToAddressID")))["Line1"]));

            // A country name with no match makes the mapper throw a plain Exception naming it.
            address.Country = "Atlantis";
            Exception unknown = Assert.Throws<Exception>(() => TestData.Run(new IICMapOrderAddressToGE(), ("GE", TestData.Entity("Orders", orderID)), ("addressPrefix", "shipto"), ("clientInput", address)));
            Assert.Equal("No Country Name Atlantis found.", unknown.Message);
        }
    }
}
