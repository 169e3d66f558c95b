using System;
using System.Security;

using System.Xml.Serialization;
using System.Xml.Linq;

using System.Data;
using System.Collections.Generic;
using System.Linq;

using Zallevia.Framework.Application;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.ExceptionManagement;

using System.Reflection;

using System.Text.RegularExpressions;

using Zallevia.Integrations.Interface;


namespace Zallevia.Integrations.Utilities
{
    /// <summary>
    /// Shared static helpers. Every stored procedure name is prefixed with the database that holds
    /// the IntegrationSystem entity, in the form "database..procedure".
    /// </summary>
    public static class Helpers
    {
       
        /// <summary>
        /// Builds a map from two columns of every row. A repeated key throws from Dictionary.Add,
        /// and null or DBNull cells become empty strings.
        /// </summary>
        public static Dictionary<string, string> GetDictionaryFromDataTable(System.Data.DataTable dataTable, string keyColumn, string valueColumn)
        {
            Dictionary<String, String> resultMap = new Dictionary<string, string>();
            foreach (DataRow row in dataTable.Rows)
            {
                resultMap.Add(row[keyColumn].SafeString(), row[valueColumn].SafeString());
            }
            return resultMap;
        }

        /// <summary>
        /// Parses "Type:Value" pairs from one attribute string. Null or empty input returns an
        /// empty map.
        /// </summary>
        public static Dictionary<string, string> BreakDownMappings(string attribute)
        {
            Dictionary<string, string> sections = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(attribute))
            {
                // Keys and values are word characters joined by - . ' or whitespace. For example,
                // "Email:EmailAddress, Phone:Tel" gives Email=EmailAddress and Phone=Tel. Pairs
                // must be split by a character outside that set, such as a comma. Otherwise the
                // next key is absorbed into the previous value and its own pair is lost.
                string pattern = @"\s*(?<Type>\w(?:[-.'\s]*\w*)*)\s*:\s*(?<Value>\w+(?:[-.'\s]*\w*)*)\s*";
                foreach (Match match in Regex.Matches(attribute, pattern))
                {
                    // Groups 1 and 2 are the named groups Type and Value. A repeated Type throws
                    // from Dictionary.Add.
                    sections.Add(match.Groups[1].Value, match.Groups[2].Value);
                }
            }
            return sections;
        }

     

        /// <summary>
        /// This interface will find an integration record mapping based on the Integration System ID, Entity ID, and Record ID
        /// </summary>
        /// <param name="Application"></param>
        /// <param name="DataAction"></param>
        /// <param name="IntegrationSystemID"></param>
        /// <param name="EntityID"></param>
        /// <param name="ZalleviaRecordID"></param>
        /// <returns></returns>
        public static long GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, long EntityID, long ZalleviaRecordID)
        {
            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationMappingIDBySystemEntityAndZalleviaRecord";

            IDataParameter[] parameters = new IDataParameter[3];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);
            parameters[1] = DataAction.GetDataParameter("EntityID", SqlDbType.BigInt, EntityID);
            parameters[2] = DataAction.GetDataParameter("RecordID", SqlDbType.BigInt, ZalleviaRecordID);

            // A null scalar converts to 0 and a DBNull or unconvertible value to -1 through
            // SafeLong, so a missing mapping can come back as either.
            return DataAction.ExecuteScalarParametrized(programName, CommandType.StoredProcedure, parameters).SafeLong();
        }

        /// <summary>
        /// This interface will find an integration record mapping based on the Integration System ID, Entity ID, and Record ID
        /// </summary>
        /// <param name="Application"></param>
        /// <param name="DataAction"></param>
        /// <param name="IntegrationSystemID"></param>
        /// <param name="EntityID"></param>
        /// <param name="ThirdPartyID"></param>
        /// <returns></returns>
        public static long GetIntegrationMappingIDBySystemEntityAndIntegrationRecord(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, long EntityID, string ThirdPartyID)
        {
            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationMappingIDBySystemEntityAndIntegrationRecord";

            IDataParameter[] parameters = new IDataParameter[3];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);
            parameters[1] = DataAction.GetDataParameter("EntityID", SqlDbType.BigInt, EntityID);
            // The outside record id is sent as text, unlike the BigInt Zallevia id in the procedure
            // above.
            parameters[2] = DataAction.GetDataParameter("RecordID", SqlDbType.NVarChar, ThirdPartyID);

            return DataAction.ExecuteScalarParametrized(programName, CommandType.StoredProcedure, parameters).SafeLong();
        }

        /// <summary>
        /// This interface will create or update a new Zallevia record with the specified values. If no RecordID is provided then a new record is created.
        /// </summary>
        /// <param name="Application"></param>
        /// <param name="EntityName"></param>
        /// <param name="RecordID"></param>
        /// <param name="mappings"></param>
        /// <returns></returns>
        public static (bool, long, string) CreateUpdateRecord(ZalleviaApplication Application, string EntityName, long RecordID, Dictionary<string, object> mappings)
        {

            //This is an error that will be generated with the new record.
            string message = string.Empty;


            //Var record will contain the new record or the updated record
            ZalleviaGenericEntityBase record = (ZalleviaGenericEntityBase)Application.GetEntityObject(EntityName, RecordID);

            //Loop through each mapping value and set the newRecord object with the corresponding value.
            foreach (KeyValuePair<string, object> item in mappings)
            {
                // Every entry in mappings is applied to the same object before a single save. An
                // empty map saves the record with no values changed.
                record.SetAddValue(item.Key, item.Value);
            }

            //This will save the newRecord object to the Zallevia Database and return the status OR the error message if there is one.
            //In addition if the save was successful, the record ID can be retrieved from the longID property of the generic object.
            return (record.Save(false, ref message), record.RecordID, message);
        }

        /// <summary>
        /// This interface overrides the function above because not all calls need to set the RecordID for a new record or update
        /// </summary>
        /// <param name="Application"></param>
        /// <param name="EntityName"></param>
        /// <param name="mappings"></param>
        /// <returns></returns>
        public static (bool, long, string) CreateUpdateRecord(ZalleviaApplication Application, string EntityName, Dictionary<string, object> mappings)
        {
          // -1 is passed as RecordID, which the summary above describes as the create-new-record
          // case.
          return CreateUpdateRecord(Application, EntityName, -1, mappings);
        }

        public static ZalleviaGenericEntityBase GetIntegrationMapping(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, long EntityID, long ZalleviaRecordID)
        {
            long ID = GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(Application, DataAction, IntegrationSystemID, EntityID, ZalleviaRecordID);
            // The looked-up id is passed on unchecked, so a failed lookup (0 or -1) still reaches
            // GetEntityObject.
            return Application.GetEntityObject("IntegrationRecordMapping", ID);
        }

        public static ZalleviaGenericEntityBase GetIntegrationMappingByIntegrationRecord(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, long EntityID, string RecordID)
        {
            long ID = GetIntegrationMappingIDBySystemEntityAndIntegrationRecord(Application, DataAction, IntegrationSystemID, EntityID, RecordID);
            return Application.GetEntityObject("IntegrationRecordMapping", ID);
        }

        public static ZalleviaGenericEntityBase GetIntegrationMapping(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, string EntityName, long RecordID)
        {
            // The entity name is resolved to its id so that the name-based overloads reuse the
            // id-based lookup.
            long EntityID = Application.GetEntityID(EntityName);
            return GetIntegrationMapping(Application, DataAction, IntegrationSystemID, EntityID, RecordID);
        }

        public static ZalleviaGenericEntityBase GetIntegrationMappingByIntegration(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, string EntityName, string ThirdPartyID)
        {
            long EntityID = Application.GetEntityID(EntityName);
            return GetIntegrationMappingByIntegrationRecord(Application, DataAction, IntegrationSystemID, EntityID, ThirdPartyID);
        }

        public static DataTable GetAllIntegrationMappings(ZalleviaApplication Application, DataAction DataAction, long EntityID, long RecordID)
        {
            return GetIntegrationMappingsByEntityAndRecord(Application, DataAction, EntityID, RecordID);
        }

        public static DataTable GetAllIntegrationMappingsByIntegrationRecord(ZalleviaApplication Application, DataAction DataAction, long EntityID, string RecordID)
        {
            return GetIntegrationMappingsByEntityAndIntegrationRecord(Application, DataAction, EntityID, RecordID);
        }

        public static DataTable GetAllIntegrationMappings(ZalleviaApplication Application, DataAction DataAction, string EntityName, long RecordID)
        {
            long EntityID = Application.GetEntityID(EntityName);
            return GetAllIntegrationMappings(Application, DataAction, EntityID, RecordID);
        }

        private static DataTable GetIntegrationMappingsByEntityAndRecord(ZalleviaApplication Application, DataAction DataAction, long EntityID, long RecordID)
        {
            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationMappingsByEntityAndRecord";

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataAction.GetDataParameter("EntityID", SqlDbType.BigInt, EntityID);
            parameters[1] = DataAction.GetDataParameter("RecordID", SqlDbType.BigInt, RecordID);

            return DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters);
        }

        private static DataTable GetIntegrationMappingsByEntityAndIntegrationRecord(ZalleviaApplication Application, DataAction DataAction, long EntityID, string RecordID)
        {
            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationMappingsByEntityAndIntegrationRecord";

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataAction.GetDataParameter("EntityID", SqlDbType.BigInt, EntityID);
            parameters[1] = DataAction.GetDataParameter("RecordID", SqlDbType.NVarChar, RecordID);

            return DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters);
        }

        public static string GetXMLFromObject(object objectToConvertToXML)
        {
            try
            {
                Dictionary<string, object> objrecords = new Dictionary<string, object>();

                // Each public instance property becomes one child element named after the property
                // and holding its value's text.
                foreach (PropertyInfo property in objectToConvertToXML.GetType().GetProperties())
                {
                    // An indexed property makes GetValue throw when given a null index, and that
                    // failure ends in the catch below. A property name repeated through hiding
                    // makes Add throw the same way.
                    objrecords.Add(property.Name, property.GetValue(objectToConvertToXML, null));
                }

                // The root element is named from ToString(). For a type that does not override it,
                // this is the full type name. A name that is not a valid XML name throws and is
                // caught.
                var XML = new XElement(objectToConvertToXML.ToString(), objrecords.Select(kv => new XElement(kv.Key, kv.Value)));
                return XML.ToString(SaveOptions.DisableFormatting);
            }
            catch (Exception ex)
            {
     
                // Every failure is published and reported as an empty string, so callers must
                // check for empty instead of catching.
                ExceptionManager.Publish(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// This will find the IntegrationID in the IntegrationClassMapping, create an instance of the class, call the config function, and return the instance to the calling function
        /// </summary>
        /// <param name="Application"></param>
        /// <param name="IntegrationID"></param>
        /// <returns></returns>
        public static IIntegrationSystem GetIntegrationSystem(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID)
        {
            //This line will retrieve the top 1 instance from the IntegrationClassMapping Entity where we find the specified IntegrationID and Class Type field is set to the required type to call this function
            DataTable dtIntegrationSystemInformation = GetIntegrationSystemInformation(Application, DataAction, IntegrationSystemID);
            // Stays null when no row is found or no instance is created. Callers get null instead
            // of an exception.
            IIntegrationSystem integration = null;

            //If any records are found then we retrieve the field values associated with the mapping 
            if (dtIntegrationSystemInformation != null && dtIntegrationSystemInformation.Rows.Count > 0)
            {
                //Store the values of ClassName and AssemblyName
                string className = dtIntegrationSystemInformation.Rows[0]["ClassName"].SafeString();
                // Only the first row is read, even when more are returned.
                string objectName = dtIntegrationSystemInformation.Rows[0]["ObjectName"].SafeString();
                string assemblyName = dtIntegrationSystemInformation.Rows[0]["AssemblyName"].SafeString();

                //Create the instance
                object instance = Application.CreateInstanceFromRepository(objectName, assemblyName, className);

                //If the instance is valid then we cast it to the IIntegration object so this function will return an IIntegration object instead of object.
                if (instance != null)
                {
                    // The cast throws InvalidCastException if the loaded class does not implement
                    // IIntegrationSystem. Config runs before the instance is handed back, so
                    // callers always receive a configured object.
                    integration = ((IIntegrationSystem)instance);
                    //Call the config function to set the ZalleviaApplication object as well as retrieve the cached values
                    integration.Config(Application, IntegrationSystemID);
                }
            }
            return integration;
        }

        public static DataTable GetIntegrationSystemInformation(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID)
        {
            // Returns the row holding ClassName, ObjectName and AssemblyName that
            // GetIntegrationSystem reads.
            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationSystemData";

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);

            return DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters);
        }

        public static DataTable GetIntegrationLogTypeAttributesByIntegrationSystemID(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID) {
            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationLogTypeAttributesByIntegrationSystemID";
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);

            return DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters);
        }

        public static long GetIntegrationLogTypeID(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID, string Type)
        {

            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationLogTypeID";
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);
            parameters[1] = DataAction.GetDataParameter("Type", SqlDbType.NVarChar, Type);


            // Queries the database on every call, unlike the cached lookup in
            // IntegrationSystemBase.
            return DataAction.ExecuteScalarParametrized(programName, CommandType.StoredProcedure, parameters).SafeLong();
        }

        public static DataTable GetIntegrationLogTypes(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID)
        {

            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationLogTypes";
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);

            return DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters);
        }

        public static Dictionary<string, string> GetIntegrationSystemAttributes(ZalleviaApplication Application, DataAction DataAction, long IntegrationSystemID)
        {

            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationSystemAttributes";
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID);
            // This overload and GetIntegrationSystemAttributesByName call the same procedure. This
            // one sends an empty name, and the other sends -1 as the id.
            parameters[1] = DataAction.GetDataParameter("IntegrationSystemName", SqlDbType.NVarChar, string.Empty);

            return GetDictionaryFromDataTable(DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters), "Name", "Value");

        }

        public static Dictionary<string, string> GetIntegrationSystemAttributesByName(ZalleviaApplication Application, DataAction DataAction, string IntegrationSystemName)
        {

            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationSystemAttributes";
            IDataParameter[] parameters = new IDataParameter[2];
            // -1 is sent as the id, so the lookup here depends on the name alone.
            parameters[0] = DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, -1);
            parameters[1] = DataAction.GetDataParameter("IntegrationSystemName", SqlDbType.NVarChar, IntegrationSystemName);

            return GetDictionaryFromDataTable(DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters), "Name", "Value");

        }

        public static Dictionary<string, string> GetIntegrationLogDataAttributes(ZalleviaApplication Application, DataAction DataAction, long IntegrationLogID)
        {

            string programName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetIntegrationLogDataAttributes";
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataAction.GetDataParameter("IntegrationLogID", SqlDbType.BigInt, IntegrationLogID);

            // Attribute names must be unique for the log, or GetDictionaryFromDataTable throws.
            return GetDictionaryFromDataTable(DataAction.GetDataTableParametrized(programName, CommandType.StoredProcedure, parameters), "Name", "Value");
        }

    }
}
