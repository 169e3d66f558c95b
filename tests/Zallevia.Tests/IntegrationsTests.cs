/*
 * Tests Helpers, IntegrationSystemBase and RestSharpWrapper directly against the test database.
 * Most tests create a new system with NewSystem, which always has the same two attributes and two
 * log types. They then read the system back through the Helpers lookups: by ID or name, by local
 * record or by outside record. Record saving is checked through CreateUpdateRecord, including the
 * message a failed save returns. The last test serves one request from an HttpListener on a free
 * loopback port and compares what RestSharpCall sent with what it returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RestSharp;
using Xunit;
using Zallevia.Framework.Application;
using Zallevia.Framework.DataServices;
using Zallevia.Integrations;
using Zallevia.Integrations.Interface;
using Zallevia.Integrations.Utilities;

namespace Zallevia.Tests
{
    public class IntegrationsTests
    {
        /// <summary>
        /// One application per test instance. Helpers receives it, and the configured system keeps
        /// a reference to this same object.
        /// </summary>
        private readonly ZalleviaApplication app = TestData.NewApplication();
        private readonly DataAction data = TestData.Data;

        /// <summary>
        /// No test here sends anything, so the loopback URL is never called. The log types are
        /// inserted in the order ProductCreate then Subscribe, and assertions below depend on that
        /// order.
        /// </summary>
        private long NewSystem(string name) => TestData.IntegrationSystem(name, "Zallevia.Integrations.IntegrationSystemBase", "Zallevia.Integrations",
            new Dictionary<string, string> { { "URL", "http://127.0.0.1:1/" }, { "username", "api" } }, "ProductCreate", "Subscribe");

        [Fact]
        public void GetIntegrationSystem_CreatesTheNamedClassAndCachesAttributesAndLogTypes()
        {
            string name = "Sys" + Guid.NewGuid().ToString("N");
            long systemID = NewSystem(name);

            // Builds the class named in the system's row and configures it from the database.
            IIntegrationSystem system = Helpers.GetIntegrationSystem(app, data, systemID);

            IntegrationSystemBase configured = Assert.IsType<IntegrationSystemBase>(system);
            Assert.Same(app, configured.Application);
            Assert.Equal("api", configured.attributes["username"]);
            // The log type keys come back in insertion order.
            Assert.Equal(new[] { "ProductCreate", "Subscribe" }, configured.logTypes.Keys.ToArray());
            Assert.Equal(configured.logTypes["Subscribe"], system.GetIntegrationLogTypeID("Subscribe"));
            // An unknown log type name gives -1 instead of throwing.
            Assert.Equal(-1, system.GetIntegrationLogTypeID("Unknown"));
            // Attributes are cached: a later change is not seen until Config runs again.
            TestData.Insert("IntegrationSystemAttributes", ("IntegrationSystemID", systemID), ("Name", "late"), ("Value", "1"));
            Assert.False(configured.attributes.ContainsKey("late"));
            // An ID that matches no system gives null.
            Assert.Null(Helpers.GetIntegrationSystem(app, data, -5));
        }

        [Fact]
        public void AttributesLogTypesAndLogDataAttributes_AreReadByIdAndByName()
        {
            string name = "Sys" + Guid.NewGuid().ToString("N");
            long systemID = NewSystem(name);
            long logID = TestData.Insert("IntegrationLog", ("IntegrationSystemID", systemID), ("Status", "New"));
            TestData.Insert("IntegrationLogDataAttributes", ("IntegrationLogID", logID), ("Name", "orderNumber"), ("Value", "42"));

            Assert.Equal("http://127.0.0.1:1/", Helpers.GetIntegrationSystemAttributes(app, data, systemID)["URL"]);
            // Lookup by name returns the same attributes as lookup by ID, in insertion order.
            Assert.Equal(new[] { "URL", "username" }, Helpers.GetIntegrationSystemAttributesByName(app, data, name).Keys.ToArray());
            DataTable logTypes = Helpers.GetIntegrationLogTypes(app, data, systemID);
            Assert.Equal(new[] { "ProductCreate", "Subscribe" }, logTypes.Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
            // Rows[1] is Subscribe only because of the insertion order in NewSystem.
            Assert.Equal(Convert.ToInt64(logTypes.Rows[1]["ID"]), Helpers.GetIntegrationLogTypeID(app, data, systemID, "Subscribe"));
            Assert.Equal("42", Helpers.GetIntegrationLogDataAttributes(app, data, logID)["orderNumber"]);
        }

        [Fact]
        public void MappingLookups_FindTheMappingByLocalOrOutsideRecord()
        {
            long systemID = NewSystem("Sys" + Guid.NewGuid().ToString("N"));
            long products = app.GetEntityID("Products");
            // Taking the ticks modulo one billion keeps the record ID below a billion, and it
            // still differs between runs.
            long recordID = DateTime.Now.Ticks % 1000000000;
            string outsideID = "ext-" + recordID;
            long mappingID = TestData.Insert("IntegrationRecordMapping", ("IntegrationSystemID", systemID), ("LinkedEntityID", products),
                ("ZalleviaRecordID", recordID), ("IntegrationRecordID", outsideID));

            // The mapping can be found from either side: the local record ID or the outside ID.
            Assert.Equal(mappingID, Helpers.GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(app, data, systemID, products, recordID));
            Assert.Equal(mappingID, Helpers.GetIntegrationMappingIDBySystemEntityAndIntegrationRecord(app, data, systemID, products, outsideID));
            Assert.Equal(outsideID, Helpers.GetIntegrationMapping(app, data, systemID, products, recordID).GetValue("IntegrationRecordID"));
            Assert.Equal(mappingID, Helpers.GetIntegrationMapping(app, data, systemID, "Products", recordID).RecordID);
            Assert.Equal(mappingID, Helpers.GetIntegrationMappingByIntegration(app, data, systemID, "Products", outsideID).RecordID);
            Assert.Equal(mappingID, Helpers.GetIntegrationMappingByIntegrationRecord(app, data, systemID, products, outsideID).RecordID);
            // These two lookups are not limited to one system. Single holds only while no other
            // mapping uses the same record ID or outside ID.
            Assert.Equal(mappingID, Convert.ToInt64(Assert.Single(Helpers.GetAllIntegrationMappings(app, data, "Products", recordID).Rows.Cast<DataRow>())["ID"]));
            Assert.Equal(mappingID, Convert.ToInt64(Assert.Single(Helpers.GetAllIntegrationMappingsByIntegrationRecord(app, data, products, outsideID).Rows.Cast<DataRow>())["ID"]));

            IIntegrationSystem system = Helpers.GetIntegrationSystem(app, data, systemID);
            // The interface method answers the same lookup as the static helper.
            Assert.Equal(mappingID, system.GetIntegrationMappingByIntegration(systemID, products, outsideID).RecordID);
            // A missing mapping gives a new, unsaved record.
            Assert.True(Helpers.GetIntegrationMapping(app, data, systemID, products, recordID + 1).RecordID <= 0);
        }

        [Fact]
        public void CreateUpdateRecord_CreatesThenUpdatesAndReportsAFailedSave()
        {
            long systemID = NewSystem("Sys" + Guid.NewGuid().ToString("N"));

            // With no record ID, CreateUpdateRecord inserts a new record and returns its ID, with
            // a message for the failure case.
            var (created, logID, createMessage) = Helpers.CreateUpdateRecord(app, "IntegrationLog",
                new Dictionary<string, object> { { "IntegrationSystemID", systemID }, { "Status", "New" }, { "Request", "payload" } });
            Assert.True(created, createMessage);
            Assert.Equal("New", TestData.Row("IntegrationLog", logID)["Status"]);

            // With a record ID, only the listed fields change. Request keeps its earlier value.
            var (updated, updatedID, _) = Helpers.CreateUpdateRecord(app, "IntegrationLog", logID, new Dictionary<string, object> { { "Status", "Sent" } });
            Assert.True(updated);
            Assert.Equal(logID, updatedID);
            DataRow row = TestData.Row("IntegrationLog", logID);
            Assert.Equal("Sent", row["Status"]);
            Assert.Equal("payload", row["Request"]);

            // IntegrationSystemID is required, so this save fails with the database's message.
            var (saved, _, message) = Helpers.CreateUpdateRecord(app, "IntegrationLog", new Dictionary<string, object> { { "Status", "New" } });
            Assert.False(saved);
            Assert.Contains("IntegrationSystemID", message);
        }

        [Fact]
        public void BreakDownMappingsAndGetXMLFromObject()
        {
            // Entries are split on commas and then on colons, and the space after each comma is
            // trimmed away.
            Assert.Equal(new Dictionary<string, string> { { "Email", "EmailAddress" }, { "Phone", "Tel" } }, Helpers.BreakDownMappings("Email:EmailAddress, Phone:Tel"));
            // Null input gives an empty dictionary rather than an exception.
            Assert.Empty(Helpers.BreakDownMappings(null));
            // A repeated key throws ArgumentException, the same error a dictionary raises when a
            // key is added twice.
            Assert.Throws<ArgumentException>(() => Helpers.BreakDownMappings("A:1, A:2"));

            // The root element is the type's full name, and the properties follow in declaration
            // order.
            Assert.Equal("<Zallevia.Tests.XmlSample><Name>Course</Name><Seats>3</Seats></Zallevia.Tests.XmlSample>",
                Helpers.GetXMLFromObject(new XmlSample { Name = "Course", Seats = 3 }));
            // The root name comes from ToString(); an invalid XML name gives an empty string.
            Assert.Equal(string.Empty, Helpers.GetXMLFromObject("not an element name"));
        }

        [Fact]
        public void RestSharpCall_SendsBodyQueryAndHeadersAndReturnsTheResponse()
        {
            using (HttpListener listener = new HttpListener())
            {
                // The port is picked beforehand because HttpListener prefixes need a fixed port.
                int port = FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The serving task answers exactly one request and then returns what it saw.
                Task<string> served = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    // Method, path with query, the X-Key header and the body are joined with
                    // spaces so a single string comparison covers all of them.
                    string seen = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.Headers["X-Key"] + " " +
                        new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"ok\":true}");
                    context.Response.StatusCode = 201;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return seen;
                });

                // The arguments are method, client, resource, an object serialized as the JSON
                // body, query parameters and headers. The returned request and response are the
                // ones used for the call.
                var (request, response) = RestSharpWrapper.RestSharpCall(Method.POST, new RestClient("http://127.0.0.1:" + port), "items",
                    new { name = "a" }, new Dictionary<string, string> { { "q", "1" } }, new Dictionary<string, string> { { "X-Key", "k" } });

                // Result blocks until the listener has handled the request.
                Assert.Equal("POST /items?q=1 k {\"name\":\"a\"}", served.Result);
                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                Assert.Equal("{\"ok\":true}", response.Content);
                Assert.Equal("items", request.Resource);
            }
            // A null client throws ArgumentNullException before any request is built.
            Assert.Throws<ArgumentNullException>(() => RestSharpWrapper.RestSharpCall(Method.GET, null, "items", null, null, null));
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port. The port is read and the
        /// socket stopped, so the port is released for the caller.
        /// </summary>
        internal static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }

    /// <summary>
    /// Two public properties, serialized in this order by GetXMLFromObject.
    /// </summary>
    public class XmlSample
    {
        public string Name { get; set; }
        public int Seats { get; set; }
    }
}
