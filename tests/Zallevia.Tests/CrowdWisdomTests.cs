using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using Zallevia.LMS.ProcessComponents;

namespace Zallevia.Tests
{
    /// <summary>ProcessInteractionRecordPC with the CrowdWisdom connector, against the CrowdWisdom stand-in.</summary>
    public class CrowdWisdomTests : IClassFixture<OutsideServicesFixture>
    {
        /// <summary>
        /// xUnit builds one OutsideServicesFixture for the whole class, so this host and the
        /// Products and Subscriptions it keeps live across tests; whatever one test leaves there is
        /// still present for the next.
        /// </summary>
        private readonly OutsideServices.OutsideServicesHost host;

        public CrowdWisdomTests(OutsideServicesFixture fixture)
        {
            host = fixture.Host;
        }

        /// <summary>
        /// Creates an integration system for the CrowdWisdom connector under a fresh "CW" plus GUID
        /// name and returns its ID. useOrders becomes "True" or "False" through bool.ToString. The
        /// mappings give the values the credit tests expect, such as "Passed" turning into class
        /// status "Completed" and meeting status 3. The trailing names match the log types the
        /// tests assert.
        /// </summary>
        private long System(bool useOrders = true, string password = "cw-secret")
        {
            long id = TestData.IntegrationSystem("CW" + Guid.NewGuid().ToString("N"), "Zallevia.LMS.Library.CrowdWisdomLMS", "Zallevia.LMS",
                new Dictionary<string, string>
                {
                    { "integrationType", "LMS" }, { "errorListSP", "spGetCrowdWisdomErrors" }, { "URL", host.BaseUrl + "/crowdwisdom" },
                    { "username", "zallevia" }, { "systemId", "ZAL-1" }, { "debugMode", "true" }, { "useOrders", useOrders.ToString() },
                    { "createEducationUnit", "true" }, { "productTypeMappings", "Online:Course" },
                    { "classStatusMappings", "Passed:Completed" }, { "meetingStatusMappings", "Passed:3" }, { "createEducationUnitStatus", "Passed" }
                }, "ProductCreate", "ProductUpdate", "Subscribe", "Unsubscribe", "Credit");
            TestData.Data.ExecuteNonQueryParametrized("UPDATE IntegrationSystem SET IntegrationPassword = @p0 WHERE ID = @p1", CommandType.Text,
                TestData.Data.GetDataParameter("@p0", password), TestData.Data.GetDataParameter("@p1", id));
            return id;
        }

        [Fact]
        public void ProductCreateAndUpdate_PublishTheProductAndMapIt()
        {
            long systemID = System();
            long productID = TestData.Course("Engines");
            long mappingID = LmsLogs.QueueProduct(systemID, productID);

            DataRow log = LmsLogs.SendLast(systemID);

            Assert.Equal("ProductCreate", log["LogType"]);
            Assert.Equal("Success", log["Status"]);
            Assert.Contains("<name>Engines</name>", (string)log["Request"]);
            Assert.Contains("success", (string)log["Response"]);
            Assert.Equal(mappingID, log["RecordMappingID"]);
            Dictionary<string, string> published = host.CrowdWisdom.Products[productID.ToString()];
            Assert.Equal(("Engines", "About Engines", "120", "USD", "Course", "Available"),
                (published["name"], published["description"], published["price"], published["currency"], published["type"], published["status"]));
            // Only the date part of startDate is pinned, so StartsWith accepts whatever time text
            // follows it.
            Assert.StartsWith("2026-01-05", published["startDate"]);
            DataRow mapping = TestData.Row("IntegrationRecordMapping", mappingID);
            Assert.Equal(productID.ToString(), mapping["IntegrationRecordID"]);
            Assert.Equal(false, mapping["Skip"]);

            TestData.Data.ExecuteNonQueryParametrized("UPDATE Products SET Name = 'Engines II' WHERE ID = @p0", CommandType.Text, TestData.Data.GetDataParameter("@p0", productID));
            TestData.Run(new AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", mappingID)));
            log = LmsLogs.SendLast(systemID);

            Assert.Equal(("ProductUpdate", "Success"), (log["LogType"], log["Status"]));
            Assert.Equal("Engines II", host.CrowdWisdom.Products[productID.ToString()]["name"]);
        }

        /// <summary>
        /// Seeds a new person with an email, a course named after that person's ID so names stay
        /// distinct, a mapping of that course to this system, and an order of type 1 with one line;
        /// returns the four IDs.
        /// </summary>
        private (long PersonID, long ProductID, long OrderID, long LineID) ShippedOrder(long systemID)
        {
            long personID = TestData.Insert("Persons", ("FirstName", "Ada"), ("Email1", "ada@example.org"));
            long productID = TestData.Course("Course " + personID);
            host.CrowdWisdom.Products[productID.ToString()] = new Dictionary<string, string> { { "id", productID.ToString() } };
            TestData.Insert("IntegrationRecordMapping", ("IntegrationSystemID", systemID), ("LinkedEntityID", TestData.NewApplication().GetEntityID("Products")),
                ("ZalleviaRecordID", productID), ("IntegrationRecordID", productID.ToString()));
            long orderID = TestData.Insert("Orders", ("OrderTypeID", 1), ("ShipToID", personID));
            long lineID = TestData.Insert("OrderDetail", ("OrderID", orderID), ("ProductID", productID));
            return (personID, productID, orderID, lineID);
        }

        [Fact]
        public void SubscribeAndUnsubscribe_SendTheLinesCheckoutRecord()
        {
            long systemID = System();
            var order = ShippedOrder(systemID);
            TestData.Run(new AfterOrderShippedPC(), ("OrderID", order.OrderID.ToString()));

            DataRow log = LmsLogs.SendLast(systemID);

            Assert.Equal(("Subscribe", "Success"), (log["LogType"], log["Status"]));
            Dictionary<string, string> subscription = host.CrowdWisdom.Subscriptions.Single(s => s["productId"] == order.ProductID.ToString());
            // transactionID carries the order line's ID, the same value a credit callback later
            // sends back as TransactionID.
            Assert.Equal((order.PersonID.ToString(), "ada@example.org", order.LineID.ToString()), (subscription["customerId"], subscription["email"], subscription["transactionID"]));
            Assert.Equal(order.PersonID, TestData.Rows("SELECT PersonID FROM LearningManagementSystemInteractions WHERE IntegrationLog = @p0", log["ID"]).Single()["PersonID"]);

            // The cancellation is an order of type 2 whose header and line point back to the
            // shipped order and line through OriginalOrderID and OriginalOrderDetailID; shipping
            // it is expected to remove the subscription.
            long cancellationID = TestData.Insert("Orders", ("OrderTypeID", 2), ("ShipToID", order.PersonID), ("OriginalOrderID", order.OrderID));
            TestData.Insert("OrderDetail", ("OrderID", cancellationID), ("ProductID", order.ProductID), ("OriginalOrderDetailID", order.LineID));
            TestData.Run(new AfterOrderShippedPC(), ("OrderID", cancellationID.ToString()));
            log = LmsLogs.SendLast(systemID);

            Assert.Equal(("Unsubscribe", "Success"), (log["LogType"], log["Status"]));
            Assert.DoesNotContain(host.CrowdWisdom.Subscriptions, s => s["productId"] == order.ProductID.ToString());

            // A line that has lost its LMS data sends an empty checkout; the debug request stays empty.
            var removed = ShippedOrder(systemID);
            TestData.Run(new AfterOrderShippedPC(), ("OrderID", removed.OrderID.ToString()));
            // The line is deleted after the order is shipped but before SendLast, so the log
            // exists while its line no longer does.
            TestData.Data.ExecuteNonQueryParametrized("DELETE FROM OrderDetail WHERE ID = @p0", CommandType.Text, TestData.Data.GetDataParameter("@p0", removed.LineID));
            log = LmsLogs.SendLast(systemID);
            Assert.Equal(("Subscribe", "Success", ""), (log["LogType"], log["Status"], log["Request"]));
        }

        [Fact]
        public void CreditWithOrders_UpdatesTheRegistrationAndCreatesOneEducationUnit()
        {
            long systemID = System();
            var order = ShippedOrder(systemID);
            // The class registration sits on the first order's line and the meeting registration
            // on a second order's line, so each TransactionID reaches a different kind of
            // registration.
            long classRegistrationID = TestData.Insert("ClassRegistrations", ("StudentID", order.PersonID), ("OrderDetailID", order.LineID), ("Status", "Registered"));
            var meetingOrder = ShippedOrder(systemID);
            long meetingRegistrationID = TestData.Insert("OrderMeetingDetail", ("AttendeeID", meetingOrder.PersonID), ("OrderDetailID", meetingOrder.LineID), ("StatusID", 1));
            // The later callbacks reuse this payload by swapping text with Replace, so the
            // substrings "\"Score\":88" and "\"TransactionID\":" followed by the line ID must stay
            // exactly as written.
            string payload = "{\"TransactionID\":" + order.LineID + ",\"CompletionStatus\":\"Passed\",\"Score\":88,\"CreditValue\":2,\"CompletionDate\":\"2026-03-01T00:00:00\"}";

            DataRow log = LmsLogs.Credit(systemID, payload);

            Assert.Equal(("Credit", "Success"), (log["LogType"], log["Status"]));
            DataRow registration = TestData.Row("ClassRegistrations", classRegistrationID);
            // "Passed" maps to "Completed" through classStatusMappings; Score 88 comes back as
            // decimal 88m and CompletionDate as a DateTime with no time part.
            Assert.Equal(("Completed", 88m, new DateTime(2026, 3, 1)), (registration["Status"], registration["Score"], registration["DateCompleted"]));
            DataRow interaction = LmsLogs.Interaction(log["ID"]);
            Assert.Equal((order.PersonID, order.ProductID, classRegistrationID), (interaction["PersonID"], interaction["ProductID"], interaction["ClassRegistration"]));
            DataRow unit = TestData.Row("EducationUnits", Convert.ToInt64(interaction["EducationUnit"]));
            // The unit's EducationUnits is CreditValue 2 as a decimal, and it points at the class
            // registration.
            Assert.Equal((order.PersonID, 2m, classRegistrationID, "CrowdWisdom LMS"), (unit["PersonID"], unit["EducationUnits"], unit["ClassRegistrationID"], unit["ExternalSource"]));

            // A repeated callback links the same unit instead of creating a second one.
            DataRow repeated = LmsLogs.Credit(systemID, payload.Replace("\"Score\":88", "\"Score\":91"));
            Assert.Equal(interaction["EducationUnit"], LmsLogs.Interaction(repeated["ID"])["EducationUnit"]);
            // The person is new to this test, so a single unit row means the repeated callback
            // created none.
            Assert.Single(TestData.Rows("SELECT ID FROM EducationUnits WHERE PersonID = @p0", order.PersonID));

            LmsLogs.Credit(systemID, payload.Replace("\"TransactionID\":" + order.LineID, "\"TransactionID\":" + meetingOrder.LineID));
            DataRow meeting = TestData.Row("OrderMeetingDetail", meetingRegistrationID);
            // meetingStatusMappings "Passed:3" gives StatusID 3 on the meeting registration, with
            // the same score of 88.
            Assert.Equal((3, 88m), (meeting["StatusID"], meeting["Score"]));

            // 987654321 matches no order line, so the log is expected to end in Error with the
            // manual-intervention text as its Response.
            DataRow unknown = LmsLogs.Credit(systemID, payload.Replace("\"TransactionID\":" + order.LineID, "\"TransactionID\":987654321"));
            Assert.Equal(("Error", "Failed to grab data for transaction ID (order line ID) 987654321. Manual intervention will be required."), (unknown["Status"], unknown["Response"]));
        }

        [Fact]
        public void CreditWithoutOrders_UsesThePayloadsPersonAndProduct()
        {
            // With useOrders false no order or registration is involved; the payload names the
            // person and product directly and carries neither TransactionID nor Score.
            long systemID = System(useOrders: false);
            long personID = TestData.Insert("Persons", ("FirstName", "Grace"));
            long productID = TestData.Course("Compilers");

            DataRow log = LmsLogs.Credit(systemID, "{\"PersonID\":" + personID + ",\"ProductID\":" + productID + ",\"CompletionStatus\":\"Passed\",\"CreditValue\":3}");

            Assert.Equal("Success", log["Status"]);
            Assert.Equal(personID, log["LinkedEntityRecordID"]);
            DataRow interaction = LmsLogs.Interaction(log["ID"]);
            Assert.Equal((personID, productID), (interaction["PersonID"], interaction["ProductID"]));
            DataRow unit = TestData.Row("EducationUnits", Convert.ToInt64(interaction["EducationUnit"]));
            // EducationUnits is CreditValue 3, and ExternalSourceDescription holds the payload's
            // CompletionStatus.
            Assert.Equal((personID, 3m, "Passed"), (unit["PersonID"], unit["EducationUnits"], unit["ExternalSourceDescription"]));
        }

        [Fact]
        public void AWrongPassword_EndsTheLogInErrorWithTheListedMessage()
        {
            long systemID = System(password: "wrong");
            long productID = TestData.Course("Refused");
            long mappingID = LmsLogs.QueueProduct(systemID, productID);

            DataRow log = LmsLogs.SendLast(systemID);

            Assert.Equal("Error", log["Status"]);
            Assert.Equal("error.authentication - The username, password or system ID was not accepted.", log["Response"]);
            Assert.False(host.CrowdWisdom.Products.ContainsKey(productID.ToString()));
        }
    }
}
