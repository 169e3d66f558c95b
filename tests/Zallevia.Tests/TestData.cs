using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using Xunit;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.DataServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zallevia.Tests
{
    /// <summary>Writes and reads test rows in the MariaDB schema that stubs/db.sh loads.</summary>
    public static class TestData
    {
        public static readonly UserCredentials Credentials = new UserCredentials();
        public static readonly DataAction Data = new DataAction(Credentials);

        public static ZalleviaApplication NewApplication() => new ZalleviaApplication(Credentials);

        public static ZalleviaGenericEntityBase Entity(string entityName, long id) => NewApplication().GetEntityObject(entityName, id);

        /// <summary>Fires a process component as the host does: properties, Config, Run.</summary>
        public static string Run(IProcessComponent component, params (string Name, object Value)[] properties)
        {
            foreach (var property in properties)
                component.Properties.AddProperty(property.Name, property.Value);
            component.Config(NewApplication());
            return component.Run();
        }

        /// <summary>Inserts one row of name/value pairs and returns its ID.</summary>
        public static long Insert(string table, params (string Name, object Value)[] values)
        {
            string sql = "INSERT INTO `" + table + "` (" + string.Join(", ", values.Select(v => "`" + v.Name + "`")) + ") VALUES (" +
                string.Join(", ", values.Select((v, i) => "@p" + i)) + "); SELECT LAST_INSERT_ID();";
            return System.Convert.ToInt64(Data.ExecuteScalarParametrized(sql, CommandType.Text, values.Select((v, i) => Data.GetDataParameter("@p" + i, v.Value)).ToArray()));
        }

        public static DataRow Row(string table, long id) => Rows("SELECT * FROM `" + table + "` WHERE ID = @p0", id).Single();

        public static List<DataRow> Rows(string sql, params object[] values)
        {
            return Data.GetDataTableParametrized(sql, CommandType.Text, values.Select((v, i) => Data.GetDataParameter("@p" + i, v)).ToArray()).Rows.Cast<DataRow>().ToList();
        }

        /// <summary>An online course with a default price of 120.</summary>
        public static long Course(string name)
        {
            long productID = Insert("Products", ("Name", name), ("Description", "About " + name), ("ProductType", "Online"), ("DateAvailable", new System.DateTime(2026, 1, 5)));
            Insert("ProductPrices", ("ProductID", productID), ("Price", 90), ("IsDefault", false));
            Insert("ProductPrices", ("ProductID", productID), ("Price", 120), ("IsDefault", true));
            return productID;
        }

        /// <summary>An integration system with its class, attributes and log types.</summary>
        public static long IntegrationSystem(string name, string className, string assemblyName, Dictionary<string, string> attributes, params string[] logTypes)
        {
            long id = Insert("IntegrationSystem", ("Name", name), ("IntegrationPassword", "secret"));
            Insert("IntegrationClassMapping", ("IntegrationSystemID", id), ("ClassName", className), ("ObjectName", className), ("AssemblyName", assemblyName));
            foreach (KeyValuePair<string, string> attribute in attributes)
                Insert("IntegrationSystemAttributes", ("IntegrationSystemID", id), ("Name", attribute.Key), ("Value", attribute.Value));
            foreach (string logType in logTypes)
                Insert("IntegrationLogTypes", ("IntegrationSystemID", id), ("Name", logType));
            return id;
        }
    }

    /// <summary>Runs the LMS logs of an integration system through the process components.</summary>
    public static class LmsLogs
    {
        /// <summary>Maps the product to the system and queues its ProductCreate log through AfterMappingSavedPC; gives the mapping's ID.</summary>
        public static long QueueProduct(long systemID, long productID)
        {
            long mappingID = TestData.Insert("IntegrationRecordMapping", ("IntegrationSystemID", systemID),
                ("LinkedEntityID", TestData.NewApplication().GetEntityID("Products")), ("ZalleviaRecordID", productID));
            TestData.Run(new Zallevia.LMS.ProcessComponents.AfterMappingSavedPC(), ("GEObject", TestData.Entity("IntegrationRecordMapping", mappingID)));
            return mappingID;
        }

        public static DataRow Last(long systemID) =>
            TestData.Rows("SELECT * FROM vwIntegrationLog WHERE IntegrationSystemID = @p0 ORDER BY ID DESC LIMIT 1", systemID).Single();

        /// <summary>Processes the system's last log with ProcessInteractionRecordPC and reads it back.</summary>
        public static DataRow ProcessLast(long systemID)
        {
            long logID = System.Convert.ToInt64(Last(systemID)["ID"]);
            Assert.Equal("SUCCESS", TestData.Run(new Zallevia.LMS.ProcessComponents.ProcessInteractionRecordPC(), ("GEObject", TestData.Entity("IntegrationLog", logID))));
            return TestData.Row("vwIntegrationLog", logID);
        }

        /// <summary>Flips the system's last, queued log to Sent and processes it, as the host's pipeline does.</summary>
        public static DataRow SendLast(long systemID)
        {
            TestData.Run(new Zallevia.LMS.ProcessComponents.FlipInteractionStatusPC(), ("GEObject", TestData.Entity("IntegrationLog", System.Convert.ToInt64(Last(systemID)["ID"]))));
            return ProcessLast(systemID);
        }

        /// <summary>Stores a credit payload through CreateCreditRecordPC and processes it.</summary>
        public static DataRow Credit(long systemID, string payload)
        {
            TestData.Run(new Zallevia.LMS.ProcessComponents.CreateCreditRecordPC(), ("Payload", payload), ("LMSSystemID", systemID.ToString()));
            return ProcessLast(systemID);
        }

        public static DataRow Interaction(object logID) =>
            TestData.Rows("SELECT * FROM LearningManagementSystemInteractions WHERE IntegrationLog = @p0", logID).Single();
    }

    /// <summary>The outside-services stand-in, started in-process on a free port.</summary>
    public class OutsideServicesFixture : System.IDisposable
    {
        /// <summary>
        /// Under Mono the first SOAP proxy, or the first form that the stand-in reads with HttpUtility,
        /// swaps the process's configuration for the web one, which has no appSettings; the swap is
        /// made here once, before any test that starts the stand-in, and undone, so the tests keep the
        /// test assembly's configuration.
        /// </summary>
        static OutsideServicesFixture()
        {
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object applicationConfiguration = configSystem.GetValue(null);
            _ = global::System.Web.Services.Configuration.WebServicesSection.Current;
            configSystem.SetValue(null, applicationConfiguration);
        }

        public OutsideServices.OutsideServicesHost Host { get; } = new OutsideServices.OutsideServicesHost(IntegrationsTests.FreePort()).Start();

        public void Dispose() => Host.Dispose();
    }
}
