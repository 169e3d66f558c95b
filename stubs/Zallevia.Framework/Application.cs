// Stand-in for the host platform's application object: the entity list (table Entities) and the
// repository that creates classes by name. Not the host's code: only the members the parts call.
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.DataServices;

namespace Zallevia.Framework.Application
{
    public class ZalleviaApplication
    {
        private DataTable m_oEntities;

        public ZalleviaApplication(UserCredentials credentials)
        {
            UserCredentials = credentials;
        }

        public UserCredentials UserCredentials { get; }

        internal DataRow GetEntityRow(string entityName)
        {
            if (m_oEntities == null)
                m_oEntities = new DataAction(UserCredentials).GetDataTable("SELECT * FROM Entities");
            return m_oEntities.Rows.Cast<DataRow>().FirstOrDefault(r => string.Equals(Convert.ToString(r["Name"]), entityName, StringComparison.OrdinalIgnoreCase));
        }

        private DataRow GetEntityRow(long entityID)
        {
            GetEntityRow(string.Empty);
            return m_oEntities.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt64(r["ID"]) == entityID);
        }

        /// <summary>
        /// The record with that ID, or a new, unsaved one for an ID of 0 or less or an ID that
        /// has no record. The class is the one the entity list names for the entity.
        /// </summary>
        public ZalleviaGenericEntityBase GetEntityObject(string entityName, long recordID)
        {
            ZalleviaGenericEntityBase entity = CreateEntity(entityName);
            entity.Load(recordID);
            return entity;
        }

        internal ZalleviaGenericEntityBase CreateEntity(string entityName)
        {
            DataRow row = GetEntityRow(entityName) ?? throw new ArgumentException("Unknown entity '" + entityName + "'.", nameof(entityName));
            string className = Convert.ToString(row["ClassName"]);
            ZalleviaGenericEntityBase entity = string.IsNullOrEmpty(className)
                ? new ZalleviaGenericEntityBase()
                : (ZalleviaGenericEntityBase)CreateInstanceFromRepository(null, Convert.ToString(row["AssemblyName"]), className);
            entity.Initialize(this, row);
            return entity;
        }

        public long GetEntityID(string entityName)
        {
            DataRow row = GetEntityRow(entityName);
            return row == null ? -1 : Convert.ToInt64(row["ID"]);
        }

        public string GetEntityName(long entityID)
        {
            return Convert.ToString(GetEntityRow(entityID)?["Name"]);
        }

        public string GetEntityBaseDatabase(string entityName)
        {
            return Convert.ToString(GetEntityRow(entityName)?["BaseDatabase"]);
        }

        public string GetEntityBaseView(string entityName)
        {
            return Convert.ToString(GetEntityRow(entityName)?["BaseView"]);
        }

        /// <summary>
        /// Loads the assembly by name and creates the class; null when either cannot be found.
        /// </summary>
        public object CreateInstanceFromRepository(string objectName, string assemblyName, string className)
        {
            try
            {
                Assembly assembly = Assembly.Load(assemblyName);
                return assembly.CreateInstance(className);
            }
            catch (Exception ex)
            {
                ExceptionManagement.ExceptionManager.Publish(ex);
                return null;
            }
        }
    }
}
