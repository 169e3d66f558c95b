// Stand-in for the host platform's generic entity: a record read from its entity's view and
// written to its table, with the sub-types the entity list names. Not the host's code: only the
// members that the parts call.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Zallevia.Framework.Application;
using Zallevia.Framework.DataServices;

namespace Zallevia.Framework.BusinessLogic.GenericEntity
{
    public class ZalleviaGenericEntityBase
    {
        private static readonly ConcurrentDictionary<string, HashSet<string>> s_oTableColumns = new ConcurrentDictionary<string, HashSet<string>>();
        private readonly Dictionary<string, object> m_oValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Type> m_oTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> m_oChanged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private DataRow m_oEntity;

        protected internal ZalleviaApplication ZalleviaApplication { get; private set; }
        public long RecordID { get; private set; } = -1;
        public long EntityID => Convert.ToInt64(m_oEntity["ID"]);
        public string EntityName => Convert.ToString(m_oEntity["Name"]);
        public string LastError { get; protected set; } = string.Empty;
        public ZalleviaFields Fields { get; }
        public ZalleviaSubTypes SubTypes { get; }
        internal ZalleviaGenericEntityBase Parent { get; set; }
        internal string ParentKeyField => Convert.ToString(m_oEntity["ParentKeyField"]);
        private string Table => m_oEntity["BaseDatabase"] + ".`" + m_oEntity["BaseTable"] + "`";
        protected DataAction DataAction => new DataAction(ZalleviaApplication.UserCredentials);

        public ZalleviaGenericEntityBase()
        {
            Fields = new ZalleviaFields(m_oValues);
            SubTypes = new ZalleviaSubTypes(this);
        }

        internal void Initialize(ZalleviaApplication application, DataRow entity)
        {
            ZalleviaApplication = application;
            m_oEntity = entity;
        }

        internal void Load(long recordID)
        {
            DataTable table = DataAction.GetDataTableParametrized("SELECT * FROM " + m_oEntity["BaseDatabase"] + ".`" + m_oEntity["BaseView"] + "` WHERE ID = @ID",
                CommandType.Text, DataAction.GetDataParameter("@ID", recordID));
            Load(table, table.Rows.Count > 0 ? table.Rows[0] : null);
        }

        internal void Load(DataTable table, DataRow row)
        {
            m_oValues.Clear();
            m_oChanged.Clear();
            foreach (DataColumn column in table.Columns)
            {
                m_oTypes[column.ColumnName] = column.DataType;
                m_oValues[column.ColumnName] = row == null ? DBNull.Value : row[column];
            }
            RecordID = row == null ? -1 : Convert.ToInt64(row["ID"]);
        }

        /// <summary>The field's value (DBNull when empty), or null for a field the record lacks.</summary>
        public virtual object GetValue(string FieldName)
        {
            return m_oValues.TryGetValue(FieldName, out object value) ? value : null;
        }

        /// <summary>Sets a field of the record, converted to the field's type; false for a field the record lacks.</summary>
        public virtual bool SetValue(string FieldName, object Value)
        {
            if (!m_oValues.ContainsKey(FieldName))
            {
                LastError = "Field '" + FieldName + "' does not exist on " + EntityName + ".";
                return false;
            }
            if (Value == null || (Value is string s && s.Length == 0 && m_oTypes[FieldName] != typeof(string)))
                Value = DBNull.Value;
            else if (Value != DBNull.Value && m_oTypes[FieldName] != Value.GetType())
            {
                try { Value = Convert.ChangeType(Value, m_oTypes[FieldName], CultureInfo.InvariantCulture); }
                catch (Exception) { }
            }
            m_oValues[FieldName] = Value;
            m_oChanged.Add(FieldName);
            return true;
        }

        /// <summary>Sets the field, or adds it to this object in memory when the record lacks it.</summary>
        public virtual void SetAddValue(string FieldName, object Value)
        {
            if (!SetValue(FieldName, Value))
            {
                m_oValues[FieldName] = Value;
                m_oTypes[FieldName] = Value?.GetType() ?? typeof(object);
                LastError = string.Empty;
            }
        }

        public bool Save(bool ShowGUIMessages = true)
        {
            string message = string.Empty;
            return Save(ShowGUIMessages, ref message);
        }

        /// <summary>Inserts or updates the record, then the sub-types that were read or added.</summary>
        public virtual bool Save(bool ShowGUIMessages, ref string ErrorMessage)
        {
            try
            {
                SaveRecord();
                foreach (ZalleviaSubTypeCollection subType in SubTypes.Loaded)
                {
                    foreach (ZalleviaGenericEntityBase child in subType)
                    {
                        child.SetValue(child.ParentKeyField, RecordID);
                        if (!child.Save(ShowGUIMessages, ref ErrorMessage))
                            throw new Exception(ErrorMessage);
                    }
                }
                LastError = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ErrorMessage = ex.Message;
                return false;
            }
        }

        private void SaveRecord()
        {
            HashSet<string> columns = s_oTableColumns.GetOrAdd(Table,
                t => new HashSet<string>(DataAction.GetDataTable("SELECT * FROM " + t + " WHERE 1 = 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName), StringComparer.OrdinalIgnoreCase));
            List<string> changed = m_oChanged.Where(f => columns.Contains(f) && !f.Equals("ID", StringComparison.OrdinalIgnoreCase)).ToList();
            IDataParameter[] parameters = changed.Select((f, i) => DataAction.GetDataParameter("@p" + i, m_oValues[f]))
                .Concat(new[] { DataAction.GetDataParameter("@ID", RecordID) }).ToArray();
            if (RecordID <= 0)
            {
                string sql = "INSERT INTO " + Table + " (" + string.Join(", ", changed.Select(f => "`" + f + "`")) + ") VALUES (" +
                    string.Join(", ", changed.Select((f, i) => "@p" + i)) + "); SELECT LAST_INSERT_ID();";
                RecordID = Convert.ToInt64(DataAction.ExecuteScalarParametrized(sql, CommandType.Text, parameters));
            }
            else if (changed.Count > 0)
            {
                string sql = "UPDATE " + Table + " SET " + string.Join(", ", changed.Select((f, i) => "`" + f + "` = @p" + i)) + " WHERE ID = @ID";
                DataAction.ExecuteNonQueryParametrized(sql, CommandType.Text, parameters);
            }
            m_oValues["ID"] = RecordID;
            m_oChanged.Clear();
        }

        /// <summary>Deletes the record, and takes it out of its parent's sub-type.</summary>
        public virtual bool Delete()
        {
            try
            {
                if (RecordID > 0)
                    DataAction.ExecuteNonQueryParametrized("DELETE FROM " + Table + " WHERE ID = @ID", CommandType.Text, DataAction.GetDataParameter("@ID", RecordID));
                Parent?.SubTypes[EntityName].Remove(this);
                RecordID = -1;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>The field's value as T, or T's default when it is empty.</summary>
        protected T Value<T>(string FieldName)
        {
            object value = GetValue(FieldName);
            return value == null || value == DBNull.Value ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The names of a record's fields, matched case-insensitively.</summary>
    public class ZalleviaFields : IEnumerable<string>
    {
        private readonly Dictionary<string, object> m_oValues;

        internal ZalleviaFields(Dictionary<string, object> values)
        {
            m_oValues = values;
        }

        public int IndexOf(string FieldName)
        {
            return m_oValues.Keys.ToList().FindIndex(k => k.Equals(FieldName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<string> GetEnumerator() => m_oValues.Keys.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ZalleviaSubTypes
    {
        private readonly ZalleviaGenericEntityBase m_oParent;
        private readonly Dictionary<string, ZalleviaSubTypeCollection> m_oLoaded = new Dictionary<string, ZalleviaSubTypeCollection>(StringComparer.OrdinalIgnoreCase);

        internal ZalleviaSubTypes(ZalleviaGenericEntityBase parent)
        {
            m_oParent = parent;
        }

        public ZalleviaSubTypeCollection this[string SubTypeName]
        {
            get
            {
                if (!m_oLoaded.TryGetValue(SubTypeName, out ZalleviaSubTypeCollection subType))
                    m_oLoaded[SubTypeName] = subType = new ZalleviaSubTypeCollection(m_oParent, SubTypeName);
                return subType;
            }
        }

        internal IEnumerable<ZalleviaSubTypeCollection> Loaded => m_oLoaded.Values.ToList();
    }

    /// <summary>The child records of one sub-type, read by the parent's ID in the sub-type's key field.</summary>
    public class ZalleviaSubTypeCollection : IEnumerable<ZalleviaGenericEntityBase>
    {
        private readonly List<ZalleviaGenericEntityBase> m_oItems = new List<ZalleviaGenericEntityBase>();
        private readonly ZalleviaGenericEntityBase m_oParent;
        private readonly string m_sName;

        internal ZalleviaSubTypeCollection(ZalleviaGenericEntityBase parent, string name)
        {
            m_oParent = parent;
            m_sName = name;
            if (parent.RecordID <= 0)
                return;
            DataRow entity = parent.ZalleviaApplication.GetEntityRow(name);
            DataAction data = new DataAction(parent.ZalleviaApplication.UserCredentials);
            DataTable table = data.GetDataTableParametrized("SELECT * FROM " + entity["BaseDatabase"] + ".`" + entity["BaseView"] + "` WHERE `" + entity["ParentKeyField"] + "` = @ID ORDER BY ID",
                CommandType.Text, data.GetDataParameter("@ID", parent.RecordID));
            foreach (DataRow row in table.Rows)
            {
                ZalleviaGenericEntityBase child = parent.ZalleviaApplication.CreateEntity(name);
                child.Load(table, row);
                child.Parent = parent;
                m_oItems.Add(child);
            }
        }

        public int Count => m_oItems.Count;

        public ZalleviaGenericEntityBase this[int index] => m_oItems[index];

        public ZalleviaGenericEntityBase Find(string FieldName, object Value)
        {
            return m_oItems.FirstOrDefault(i => string.Equals(Convert.ToString(i.GetValue(FieldName), CultureInfo.InvariantCulture), Convert.ToString(Value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new child record, saved with its parent.</summary>
        public ZalleviaGenericEntityBase Add()
        {
            ZalleviaGenericEntityBase child = m_oParent.ZalleviaApplication.GetEntityObject(m_sName, -1);
            child.Parent = m_oParent;
            m_oItems.Add(child);
            return child;
        }

        internal void Remove(ZalleviaGenericEntityBase child) => m_oItems.Remove(child);

        public IEnumerator<ZalleviaGenericEntityBase> GetEnumerator() => m_oItems.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
