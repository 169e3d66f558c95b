/*
 * Tests the LMS process components that run after records are saved, using IntegrationSystemBase
 * systems typed as LMS, so no log is ever sent. Product and class saves bump DateUpdated on
 * matching product mappings. Mapping saves queue ProductCreate or ProductUpdate logs. A shipped
 * order queues a Subscribe or Unsubscribe log, with an interaction row, for each mapped line. A
 * status flip and credit log creation are covered too. Components run through TestData.Run, which
 * reports SUCCESS or FAILURE, and results are read back from vwIntegrationLog and
 * IntegrationRecordMapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using Zallevia.LMS.ProcessComponents;

namespace Zallevia.Tests
{
    public class LmsComponentsTests
    {
        /// <summary>
        /// The five log types every system here accepts. A component can only queue a log whose
        /// type the system has.
        /// </summary>
        private static readonly string[] LogTypes = { "ProductCreate", "ProductUpdate", "Subscribe", "Unsubscribe", "Credit" };

        /// <summary>
        /// integrationType LMS is always set. A caller attribute with the same name overwrites a
        /// default, because the indexer assigns instead of adding.
        /// </summary>
        private static long LmsSystem(params (string Name, string Value)[] attributes)
        {
            Dictionary<string, string> all = new Dictionary<string, string> { { "integrationType", "LMS" } };
            foreach (var attribute in attributes)
                all[attribute.Name] = attribute.Value;
            return TestData.IntegrationSystem("LMS" + Guid.NewGuid().ToString("N"), "Zallevia.Integrations.IntegrationSystemBase", "Zallevia.Integrations", all, LogTypes);
        }

        private static long EntityID(string name) => TestData.NewApplication().GetEntityID(name);

        /// <summary>
        /// A null outsideID leaves the mapping unsent. skip sets the Skip flag that makes
        /// mapping-save processing ignore it.
        /// </summary>
        private static long Mapping(long systemID, string entity, long recordID, string outsideID = null, bool skip = false) =>
            TestData.Insert("IntegrationRecordMapping", ("IntegrationSystemID", systemID), ("LinkedEntityID", EntityID(entity)),
                ("ZalleviaRecordID", recordID), ("IntegrationRecordID", outsideID), ("Skip", skip));

        /// <summary>
        /// A new mapping is inserted without DateUpdated, so a non-null value means a component has
        /// touched it since.
        /// </summary>
        private static bool Bumped(long mappingID) => TestData.Row("IntegrationRecordMapping", mappingID)["DateUpdated"] != DBNull.Value;

        /// <summary>
        /// Ordering by ID puts the logs in the order they were queued.
        /// </summary>
        private static List<DataRow> Logs(long systemID) =>
            TestData.Rows("SELECT * FROM vwIntegrationLog WHERE IntegrationSystemID = @p0 ORDER BY ID", systemID);

        [Fact]
        public void AfterProductSavedPC_BumpsTheMappingsOfASavedProductOrOfARecordWithAProductID()
        {
            long systemID = LmsSystem();
            long productID = TestData.Insert("Products", ("Name", "Course"));
            long mappingID = Mapping(systemID, "Products", productID);

            Assert.Equal("SUCCESS", TestData.Run(new AfterProductSavedPC(), ("GEObject", TestData.Entity("Products", productID))));
            Assert.True(Bumped(mappingID));

            long otherProductID = TestData.Insert("Products", ("Name", "Other"));
            long otherMappingID = Mapping(systemID, "Products", otherProductID);
            long priceID = TestData.Insert("ProductPrices", ("ProductID", otherProductID), ("Price", 10));
            // A ProductPrices record is accepted through its ProductID, and the mapping of that
            // product is bumped.
            Assert.Equal("SUCCESS", TestData.Run(new AfterProductSavedPC(), ("GEObject", TestData.Entity("ProductPrices", priceID))));
            Assert.True(Bumped(otherMappingID));

            // With no GEObject the component reports FAILURE.
            Assert.Equal("FAILURE", TestData.Run(new AfterProductSavedPC()));
        }

        [Fact]
        public void AfterProductSavedPC_LeavesAMeetingProductAloneWhenStopDoubleSendIsOn()
        {
            // With stopDoubleSendOnMeetingProduct on, a product that has a Meetings row keeps its
            // mapping untouched, while a plain product is still bumped.
            long systemID = LmsSystem(("stopDoubleSendOnMeetingProduct", "true"));
            long meetingProductID = TestData.Insert("Products", ("Name", "Meeting"));
            TestData.Insert("Meetings", ("ProductID", meetingProductID));
            long meetingMappingID = Mapping(systemID, "Products", meetingProductID);
            long courseProductID = TestData.Insert("Products", ("Name", "Course"));
            long courseMappingID = Mapping(systemID, "Products", courseProductID);

            Assert.Equal("SUCCESS", TestData.Run(new AfterProductSavedPC(), ("GEObject", TestData.Entity("Products", meetingProductID))));
            Assert.Equal("SUCCESS", TestData.Run(new AfterProductSavedPC(), ("GEObject", TestData.Entity("Products", courseProductID))));

            Assert.False(Bumped(meetingMappingID));
            Assert.True(Bumped(courseMappingID));
        }

        [Fact]
        public void AfterClassSavedPC_BumpsTheMappingsOfTheClassProduct()
        {
            long systemID = LmsSystem();
            long productID = TestData.Insert("Products", ("Name", "Class product"));
            long mappingID = Mapping(systemID, "Products", productID);
            long classID = TestData.Insert("Classes", ("ProductID", productID), ("Name", "Spring class"));

            Assert.Equal("SUCCESS", TestData.Run(new AfterClassSavedPC(), ("GEObject", TestData.Entity("Classes", classID))));

            Assert.True(Bumped(mappingID));
        }

        [Fact]
        public void AfterMappingSavedPC_QueuesProductCreateOrProductUpdate()
        {
            // Only mappings for entities named in mappingEntitiesToProcess are handled. A mapping
            // without an outside ID queues ProductCreate, and one with an outside ID queues
            // ProductUpdate.
            long systemID = LmsSystem(("mappingEntitiesToProcess", "Products"));
            long newProductID = TestData.Insert("Products", ("Name", "New"));
            long sentProductID = TestData.Insert("Products", ("Name", "Sent"));
            long newMappingID = Mapping(systemID, "Products", newProductID);
            long sentMappingID = Mapping(systemID, "Products", sentProductID, "CW-" + sentProductID);

            Assert.Equal("SUCCESS", TestData.Run(new AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", newMappingID))));
            Assert.Equal("SUCCESS", TestData.Run(new AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", sentMappingID))));

            List<DataRow> logs = Logs(systemID);
            Assert.Equal(new object[] { "ProductCreate", "ProductUpdate" }, logs.Select(l => l["LogType"]).ToArray());
            Assert.All(logs, l => Assert.Equal("New", l["Status"]));
            // LinkedEntityRecordID holds the product ID, not the mapping ID.
            Assert.Equal(new object[] { newProductID, sentProductID }, logs.Select(l => l["LinkedEntityRecordID"]).ToArray());
            Assert.Equal(EntityID("Products"), logs[0]["LinkedEntityID"]);
        }

        [Fact]
        public void AfterMappingSavedPC_QueuesNothingForSkipOrAnEntityOutsideTheList()
        {
            // Classes is the only listed entity, so the product mapping is outside the list, and
            // the class mapping is excluded by its Skip flag.
            long systemID = LmsSystem(("mappingEntitiesToProcess", "Classes"));
            long productID = TestData.Insert("Products", ("Name", "Product"));
            long classID = TestData.Insert("Classes", ("ProductID", productID));
            long productMappingID = Mapping(systemID, "Products", productID);
            long skippedMappingID = Mapping(systemID, "Classes", classID, skip: true);

            Assert.Equal("SUCCESS", TestData.Run(new AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", productMappingID))));
            Assert.Equal("SUCCESS", TestData.Run(new AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", skippedMappingID))));

            Assert.Empty(Logs(systemID));
        }

        [Fact]
        public void FlipInteractionStatusPC_TurnsANewLogIntoSentAndLeavesOthers()
        {
            long systemID = LmsSystem();
            long newLogID = TestData.Insert("IntegrationLog", ("IntegrationSystemID", systemID), ("Status", "New"));
            long errorLogID = TestData.Insert("IntegrationLog", ("IntegrationSystemID", systemID), ("Status", "Error"));

            // Only a log in status New becomes Sent. A log in Error keeps its status.
            Assert.Equal("SUCCESS", TestData.Run(new FlipInteractionStatusPC(), ("GEObject", TestData.Entity("IntegrationLog", newLogID))));
            Assert.Equal("SUCCESS", TestData.Run(new FlipInteractionStatusPC(), ("GEObject", TestData.Entity("IntegrationLog", errorLogID))));

            Assert.Equal("Sent", TestData.Row("IntegrationLog", newLogID)["Status"]);
            Assert.Equal("Error", TestData.Row("IntegrationLog", errorLogID)["Status"]);
        }

        /// <summary>
        /// Only the course product has a mapping, with an outside ID as if already sent, so it is
        /// the only LMS line. The book line has no mapping and should produce nothing.
        /// </summary>
        private static (long OrderID, long LmsLineID, long MappingID) ShippedOrder(long systemID, int orderTypeID, string shipTrackingNum = null)
        {
            long lmsProductID = TestData.Insert("Products", ("Name", "Online course"));
            long bookProductID = TestData.Insert("Products", ("Name", "Book"));
            long mappingID = Mapping(systemID, "Products", lmsProductID, "CW-" + lmsProductID);
            long orderID = TestData.Insert("Orders", ("OrderTypeID", orderTypeID), ("ShipTrackingNum", shipTrackingNum));
            long lmsLineID = TestData.Insert("OrderDetail", ("OrderID", orderID), ("ProductID", lmsProductID));
            TestData.Insert("OrderDetail", ("OrderID", orderID), ("ProductID", bookProductID));
            return (orderID, lmsLineID, mappingID);
        }

        [Fact]
        public void AfterOrderShippedPC_QueuesASubscribeLogAndAnInteractionPerLmsLine()
        {
            long systemID = LmsSystem();
            var order = ShippedOrder(systemID, 1);

            // Exactly one log comes back, because the book line's product has no mapping.
            Assert.Equal("SUCCESS", TestData.Run(new AfterOrderShippedPC(), ("GEObject", TestData.Entity("Orders", order.OrderID))));

            DataRow log = Assert.Single(Logs(systemID));
            Assert.Equal("Subscribe", log["LogType"]);
            Assert.Equal("New", log["Status"]);
            Assert.Equal(order.LmsLineID, log["LinkedEntityRecordID"]);
            // Before sending, the log points at the product's mapping.
            Assert.Equal(order.MappingID, log["RecordMappingID"]);
            // Each queued log gets one interaction row, found through its IntegrationLog column.
            DataRow interaction = Assert.Single(TestData.Rows("SELECT * FROM LearningManagementSystemInteractions WHERE IntegrationLog = @p0", log["ID"]));
            Assert.Equal(order.OrderID, interaction["OrderID"]);
            Assert.Equal(order.LmsLineID, interaction["OrderLineID"]);
        }

        [Fact]
        public void AfterOrderShippedPC_UnsubscribesACancellationFromAnOrderIDAndSkipsASkipOrder()
        {
            long systemID = LmsSystem();
            var cancellation = ShippedOrder(systemID, 2);
            var skipped = ShippedOrder(systemID, 1, "Skip");

            // Order type 2 produces Unsubscribe. The order ID is passed as a string parameter
            // instead of an entity.
            Assert.Equal("SUCCESS", TestData.Run(new AfterOrderShippedPC(), ("OrderID", cancellation.OrderID.ToString())));
            // A ShipTrackingNum of Skip makes the component queue nothing for this order.
            Assert.Equal("SUCCESS", TestData.Run(new AfterOrderShippedPC(), ("GEObject", TestData.Entity("Orders", skipped.OrderID))));

            DataRow log = Assert.Single(Logs(systemID));
            Assert.Equal("Unsubscribe", log["LogType"]);
            Assert.Equal(cancellation.LmsLineID, log["LinkedEntityRecordID"]);
            // An OrderID that is not a number gives FAILURE.
            Assert.Equal("FAILURE", TestData.Run(new AfterOrderShippedPC(), ("OrderID", "none")));
        }

        [Fact]
        public void CreateCreditRecordPC_StoresThePayloadAsACreditLog()
        {
            long systemID = LmsSystem();
            string payload = "{\"TransactionID\":5,\"CompletionStatus\":\"Passed\"}";

            // Both Payload and LMSSystemID are needed; without Payload the run fails and queues no
            // log.
            Assert.Equal("SUCCESS", TestData.Run(new CreateCreditRecordPC(), ("Payload", payload), ("LMSSystemID", systemID.ToString())));
            Assert.Equal("FAILURE", TestData.Run(new CreateCreditRecordPC(), ("LMSSystemID", systemID.ToString())));

            DataRow log = Assert.Single(Logs(systemID));
            Assert.Equal("Credit", log["LogType"]);
            Assert.Equal(payload, log["Request"]);
            // The credit log is linked to the Persons entity. The person itself is resolved later,
            // when the credit is processed.
            Assert.Equal(EntityID("Persons"), log["LinkedEntityID"]);
        }
    }
}
