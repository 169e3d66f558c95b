using System.Collections.Generic;
using System.Data;
using System.Linq;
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

    /// <summary>The outside-services stand-in, started in-process on a free port.</summary>
    public class OutsideServicesFixture : System.IDisposable
    {
        public OutsideServices.OutsideServicesHost Host { get; } = new OutsideServices.OutsideServicesHost(IntegrationsTests.FreePort()).Start();

        public void Dispose() => Host.Dispose();
    }
}
