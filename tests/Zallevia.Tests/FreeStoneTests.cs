/*
 * Exercises the FreeStone LMS connector end to end, from queued work to the records the FreeStone
 * service object holds. The constructor registers a new integration system whose URL is the
 * fixture host's /freestone/ path. Each test then queues work: a product mapping, a shipped order
 * or a credit payload. It sends the newest log with LmsLogs.SendLast and checks two things: the
 * log row, and the Seminars, Topics, Products, Customers and Orders dictionaries on the service
 * object. Helpers publish a course, build orders and read back this system's
 * IntegrationRecordMapping rows, so later steps can follow the platform IDs the first send
 * produced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zallevia.LMS.ProcessComponents;

namespace Zallevia.Tests
{
    /// <summary>ProcessInteractionRecordPC with the FreeStone connector, against the FreeStone stand-in.</summary>
    public class FreeStoneTests : IClassFixture<OutsideServicesFixture>
    {
        /// <summary>
        /// Shared through the class fixture, so its dictionaries also hold records from other
        /// tests. Assertions therefore look entries up by the IDs this test obtained, or by codes
        /// built from its own record IDs.
        /// </summary>
        private readonly OutsideServices.FreeStoneService freeStone;
        /// <summary>
        /// xUnit builds a new instance for every test, so every test gets its own system, and every
        /// mapping and log query below filters on it.
        /// </summary>
        private readonly long systemID;

        public FreeStoneTests(OutsideServicesFixture fixture)
        {
            freeStone = fixture.Host.FreeStone;
            // The GUID suffix keeps system names distinct across instances. The trailing arguments
            // are the log types the system accepts. Later tests assert on values that line up with
            // these attributes: medium_id "2" next to the Online:2 medium mapping, registration
            // status Completed for a Passed credit, and an EducationUnits row because
            // createEducationUnit is true.
            systemID = TestData.IntegrationSystem("FS" + Guid.NewGuid().ToString("N"), "Zallevia.LMS.Library.FreeStoneLMS", "Zallevia.LMS",
                new Dictionary<string, string>
                {
                    { "integrationType", "LMS" }, { "URL", fixture.Host.BaseUrl + "/freestone/" }, { "username", "zallevia" },
                    { "spForProduct", "spFreeStoneProduct" }, { "spForCourse", "spFreeStoneCourse" }, { "spForCustomer", "spFreeStoneCustomer" },
                    { "debugMode", "false" }, { "createEducationUnit", "true" }, { "mediumMappings", "Online:2" },
                    { "classStatusMappings", "Passed:Completed" }, { "meetingStatusMappings", "Passed:3" }, { "createEducationUnitStatus", "Passed" }
                }, "ProductCreate", "ProductUpdate", "Subscribe", "Unsubscribe", "Credit");
            // The password is written straight to the IntegrationSystem row after creation,
            // because the TestData.IntegrationSystem call shown here takes no password argument.
            TestData.Data.ExecuteNonQueryParametrized("UPDATE IntegrationSystem SET IntegrationPassword = 'fs-secret' WHERE ID = @p0", CommandType.Text,
                TestData.Data.GetDataParameter("@p0", systemID));
        }

        /// <summary>
        /// Opens a new application on each call, only to turn an entity name into its ID.
        /// </summary>
        private static long EntityID(string name) => TestData.NewApplication().GetEntityID(name);

        /// <summary>
        /// SingleOrDefault gives null when this system has no mapping for the record and throws
        /// when it has more than one. Callers index the result directly, so a missing mapping
        /// surfaces as a NullReferenceException rather than an assertion message.
        /// </summary>
        private DataRow Mapping(string entity, long recordID) => TestData.Rows("SELECT * FROM IntegrationRecordMapping WHERE IntegrationSystemID = @p0 AND LinkedEntityID = @p1 AND ZalleviaRecordID = @p2",
            systemID, EntityID(entity), recordID).SingleOrDefault();

        /// <summary>A course created on FreeStone through ProductCreate; gives the product ID.</summary>
        private long PublishedCourse(string name)
        {
            // Creates the course locally, queues its product mapping and sends it at once. Later
            // steps can then order a product FreeStone already knows.
            long productID = TestData.Course(name);
            LmsLogs.QueueProduct(systemID, productID);
            // Failing here stops the test before any order work, so later failures are never
            // caused by an unpublished course.
            Assert.Equal("Success", LmsLogs.SendLast(systemID)["Status"]);
            return productID;
        }

        /// <summary>
        /// Order type 1 is the default. Cancelling orders pass 2 together with originalLineID,
        /// which points the new line at the line it cancels. Both IDs are returned because order
        /// mappings are keyed on the line, not the order.
        /// </summary>
        private static (long OrderID, long LineID) Order(long personID, long productID, int orderTypeID = 1, long? originalLineID = null)
        {
            long orderID = TestData.Insert("Orders", ("OrderTypeID", orderTypeID), ("ShipToID", personID));
            return (orderID, TestData.Insert("OrderDetail", ("OrderID", orderID), ("ProductID", productID), ("OriginalOrderDetailID", originalLineID)));
        }

        /// <summary>
        /// Only the newest log for this system is sent and returned. A shipment that queues several
        /// logs would show only the last one here.
        /// </summary>
        private DataRow Ship(long orderID)
        {
            // The order ID goes in as a string parameter named OrderID, not as an entity object.
            TestData.Run(new AfterOrderShippedPC(), ("OrderID", orderID.ToString()));
            return LmsLogs.SendLast(systemID);
        }

        [Fact]
        public void ProductCreateAndUpdate_CreateTheSeminarTopicAndProductThenPutTheSeminar()
        {
            // Before the first send the mapping has no IntegrationRecordID, which is the state
            // that makes it queue a ProductCreate.
            long productID = TestData.Course("Difference Engines");
            long mappingID = LmsLogs.QueueProduct(systemID, productID);

            DataRow log = LmsLogs.SendLast(systemID);

            // RecordMappingID ties the sent log back to the mapping that queued it.
            Assert.Equal(("ProductCreate", "Success", mappingID), (log["LogType"], log["Status"], log["RecordMappingID"]));
            // After the send, the mapping holds the seminar ID FreeStone returned. The same ID
            // keys both the Seminars and Topics dictionaries.
            string seminarID = (string)TestData.Row("IntegrationRecordMapping", mappingID)["IntegrationRecordID"];
            Assert.Equal("Difference Engines", (string)freeStone.Seminars[seminarID]["name"]);
            // Products are found by code, which is the local product ID as a string. Single also
            // asserts that only one such product exists.
            JObject product = freeStone.Products.Values.Single(p => (string)p["code"] == productID.ToString());
            Assert.Equal(((string)freeStone.Topics[seminarID]["ID"], "2", "120.00"), ((string)product["topic_id"], (string)product["medium_id"], (string)product["price"]));

            TestData.Data.ExecuteNonQueryParametrized("UPDATE Products SET Name = 'Difference Engines II' WHERE ID = @p0", CommandType.Text, TestData.Data.GetDataParameter("@p0", productID));
            // The mapping now carries an outside ID, so saving it again queues ProductUpdate
            // instead of a second ProductCreate.
            TestData.Run(new AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", mappingID)));
            log = LmsLogs.SendLast(systemID);

            Assert.Equal(("ProductUpdate", "Success"), (log["LogType"], log["Status"]));
            Assert.Equal("Difference Engines II", (string)freeStone.Seminars[seminarID]["name"]);
        }

        [Fact]
        public void Subscribe_CreatesOrUpdatesTheCustomerThenPlacesAndMapsTheOrder()
        {
            long productID = PublishedCourse("Subscribed course");
            // The GUID in the address keeps the email unique for every run.
            long personID = TestData.Insert("Persons", ("FirstName", "Ada"), ("LastName", "Lovelace"), ("Email1", "ada" + Guid.NewGuid().ToString("N") + "@example.org"));
            var order = Order(personID, productID);

            DataRow log = Ship(order.OrderID);

            Assert.Equal(("Subscribe", "Success"), (log["LogType"], log["Status"]));
            // The person gets its own mapping, under the Persons entity, whose outside ID is
            // FreeStone's customer ID.
            string customerID = (string)Mapping("Persons", personID)["IntegrationRecordID"];
            Assert.Equal(personID.ToString(), (string)freeStone.Customers[customerID]["external_id"]);
            DataRow lineMapping = Mapping("OrderLines", order.LineID);
            JObject placed = freeStone.Orders[(string)lineMapping["IntegrationRecordID"]];
            Assert.Equal((customerID, productID.ToString()), ((string)placed["customer_id"], (string)placed["product_code"]));
            // After sending, the log points at the order line's mapping, not the product mapping
            // it was queued with.
            Assert.Equal(lineMapping["ID"], log["RecordMappingID"]);
            // The interaction row written with the log records which person the subscription was
            // for.
            Assert.Equal(personID, LmsLogs.Interaction(log["ID"])["PersonID"]);

            // The same line again is refused; a mapped person is updated, not created again.
            DataRow again = Ship(order.OrderID);
            // The order line is already mapped, so shipping the same order again ends in Error
            // instead of placing a duplicate order.
            Assert.Equal("Error", again["Status"]);
            Assert.StartsWith("Order already sync", (string)again["Response"]);

            // Changing the first name and shipping a second order checks two things: the existing
            // customer is updated, and no second customer is created.
            TestData.Data.ExecuteNonQueryParametrized("UPDATE Persons SET FirstName = 'Augusta' WHERE ID = @p0", CommandType.Text, TestData.Data.GetDataParameter("@p0", personID));
            var second = Order(personID, productID);
            Assert.Equal("Success", Ship(second.OrderID)["Status"]);
            Assert.Equal("Augusta", (string)freeStone.Customers[customerID]["first_name"]);
            // Exactly one customer may carry this person's ID as external_id, even after two
            // successful subscriptions.
            Assert.Single(freeStone.Customers.Values, c => (string)c["external_id"] == personID.ToString());
        }

        [Fact]
        public void Subscribe_RefusesAPersonWithoutAnEmail()
        {
            long productID = PublishedCourse("No email course");
            // The person has no Email1, which the subscription needs to build the customer.
            long personID = TestData.Insert("Persons", ("FirstName", "Nomail"));

            DataRow log = Ship(Order(personID, productID).OrderID);

            // The error names the person ID, so the failing record can be found from the log
            // alone.
            Assert.Equal(("Error", "Email1 not exist for Person ID : " + personID), (log["Status"], log["Response"]));
        }

        [Fact]
        public void Unsubscribe_RevokesTheOriginalLinesOrderAndMapsTheCancellingLine()
        {
            long productID = PublishedCourse("Revoked course");
            long personID = TestData.Insert("Persons", ("FirstName", "Grace"), ("Email1", "grace" + Guid.NewGuid().ToString("N") + "@example.org"));
            var order = Order(personID, productID);
            // The first shipment places the order whose platform ID the cancellation must find
            // through the original line's mapping.
            Ship(order.OrderID);
            string platformOrderID = (string)Mapping("OrderLines", order.LineID)["IntegrationRecordID"];
            // Order type 2 with the first line as its original makes this a cancellation.
            var cancellation = Order(personID, productID, 2, order.LineID);

            DataRow log = Ship(cancellation.OrderID);

            Assert.Equal(("Unsubscribe", "Success"), (log["LogType"], log["Status"]));
            // The platform order is flagged revoked rather than removed, so it stays readable
            // here.
            Assert.True((bool)freeStone.Orders[platformOrderID]["revoked"]);
            // The cancelling line is mapped to the same platform order ID as the line it cancels.
            Assert.Equal(platformOrderID, Mapping("OrderLines", cancellation.LineID)["IntegrationRecordID"]);

            // This line is never shipped, so it has no mapping, and a cancellation that points at
            // it cannot find a platform order.
            var neverSent = Order(personID, TestData.Course("Never sent"), 1);
            var lateCancellation = Order(personID, productID, 2, neverSent.LineID);
            log = Ship(lateCancellation.OrderID);
            // The error carries the original line's ID, not the cancelling line's.
            Assert.Equal(("Error", "Original Order Line not sync, check Order Detail ID: " + neverSent.LineID), (log["Status"], log["Response"]));
        }

        [Fact]
        public void Credit_FindsTheLineByThePlatformOrderAndRecordsTheCredit()
        {
            long productID = PublishedCourse("Credited course");
            long personID = TestData.Insert("Persons", ("FirstName", "Alan"), ("Email1", "alan" + Guid.NewGuid().ToString("N") + "@example.org"));
            var order = Order(personID, productID);
            // The registration exists before shipping and points at the order line, so the credit
            // can later find it through that line.
            long registrationID = TestData.Insert("ClassRegistrations", ("StudentID", personID), ("OrderDetailID", order.LineID), ("Status", "Registered"));
            Ship(order.OrderID);
            string platformOrderID = (string)Mapping("OrderLines", order.LineID)["IntegrationRecordID"];

            // TransactionID is the platform order ID, written as a JSON number. The credit is
            // matched to a local line through the order line mapping.
            DataRow log = LmsLogs.Credit(systemID, "{\"TransactionID\":" + platformOrderID + ",\"CompletionStatus\":\"Passed\",\"Score\":95,\"CreditValue\":4,\"CompletionDate\":\"2026-04-01T00:00:00\"}");

            // A credit log is linked to the person, not to the order line.
            Assert.Equal(("Credit", "Success", personID), (log["LogType"], log["Status"], log["LinkedEntityRecordID"]));
            DataRow interaction = LmsLogs.Interaction(log["ID"]);
            // The interaction records both the order line and the registration the credit was
            // resolved to.
            Assert.Equal((order.LineID, registrationID), (interaction["OrderLineID"], interaction["ClassRegistration"]));
            DataRow registration = TestData.Row("ClassRegistrations", registrationID);
            // CompletionStatus Passed becomes registration status Completed, and Score 95 is
            // stored as the decimal 95.
            Assert.Equal(("Completed", 95m), (registration["Status"], registration["Score"]));
            DataRow unit = TestData.Row("EducationUnits", Convert.ToInt64(interaction["EducationUnit"]));
            // CreditValue 4 becomes the EducationUnits amount on a new unit for the same person.
            Assert.Equal((personID, 4m, "FreeStone LMS"), (unit["PersonID"], unit["EducationUnits"], unit["ExternalSource"]));

            // No mapping has this outside ID, so the credit fails before any line lookup.
            log = LmsLogs.Credit(systemID, "{\"TransactionID\":987654321,\"CompletionStatus\":\"Passed\"}");
            Assert.Equal(("Error", "Record Mapping Not Found"), (log["Status"], log["Response"]));

            // A mapping whose order line is gone: the log ends in Error with the reason.
            TestData.Insert("IntegrationRecordMapping", ("IntegrationSystemID", systemID), ("LinkedEntityID", EntityID("OrderLines")), ("ZalleviaRecordID", 987654321), ("IntegrationRecordID", "987654322"));
            log = LmsLogs.Credit(systemID, "{\"TransactionID\":987654322,\"CompletionStatus\":\"Passed\"}");
            Assert.Equal(("Error", "Failed to grab data for transaction ID (order line ID) 987654322. Manual intervention will be required."), (log["Status"], log["Response"]));
        }
    }
}
