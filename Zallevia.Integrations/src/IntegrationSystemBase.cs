using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;


using Zallevia.Integrations.Interface;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Integrations.Utilities;


namespace Zallevia.Integrations
{
  /// <summary>
  /// Base implementation of IIntegrationSystem. Config must run before any lookup, because the
  /// helpers need Application and DataAction and GetIntegrationLogTypeID reads the logTypes cache.
  /// </summary>
  public class IntegrationSystemBase : IIntegrationSystem
  {
    #region Protected Members
    protected ZalleviaApplication m_oApp = null;
    protected DataAction m_oData = null;
    #endregion

    #region Public Properties    
    public DataAction DataAction
    {
      get { return m_oData;}
      set { m_oData = value; }
    }
    public ZalleviaApplication Application
    {
      get { return m_oApp;}
      set { m_oApp = value; }
    }
    public virtual Dictionary<string, string> attributes { get; set; }
    public virtual Dictionary<string, int> logTypes { get; set; }
    #endregion

    #region Constructors
    public IntegrationSystemBase() {/*Default constructor*/}

    public IntegrationSystemBase(ZalleviaApplication inApplication)
    {
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sets the ZalleviaApplication object, the DataAction object and caches the attributes & log types
    /// </summary>
    /// <param name="ZalleviaApplication"></param>
    /// <param name="IntegrationSystemID"></param>
    public virtual void Config(ZalleviaApplication ZalleviaApplication, long IntegrationSystemID)
    {
      // Application is set first because the DataAction is built from its UserCredentials, and
      // both caches below are read through these two objects.
      this.Application = ZalleviaApplication;
      this.DataAction = new DataAction(this.Application.UserCredentials);
      // Attributes and log types are read once here. Later database changes are not seen until
      // Config runs again.
      this.attributes = this.GetIntegrationSystemAttributes(IntegrationSystemID);
      this.logTypes = this.GetIntegrationLogTypes(IntegrationSystemID);
    }

    /// <summary>
    /// Retrieves the IntegrationSystem Attributes with the provided IntegrationSystemID
    /// </summary>
    /// <param name="IntegrationSystemID"></param>
    /// <returns></returns>
    public virtual Dictionary<string, string> GetIntegrationSystemAttributes(long IntegrationSystemID)
    {
      return Helpers.GetIntegrationSystemAttributes(this.Application, this.DataAction, IntegrationSystemID);
    }

    /// <summary>
    /// Retrieves the IntegrationLog Type ID by using the type provided
    /// </summary>
    /// <param name="Type"></param>
    /// <returns></returns>
    public virtual long GetIntegrationLogTypeID(string Type)
    {
      // An unknown type name returns -1 rather than throwing. logTypes stays null until Config or
      // the setter fills it, and this line throws in that state.
      if (this.logTypes.ContainsKey(Type))
      {
        return this.logTypes[Type];
      }
      return -1;
    }

    /// <summary>
    /// Retrieves all IntegrationLogTypes by the IntegrationSystemID
    /// </summary>
    /// <param name="IntegrationSystemID"></param>
    /// <returns></returns>
    public virtual Dictionary<string, int> GetIntegrationLogTypes(long IntegrationSystemID)
    {
      // Dictionary.Add throws on a repeated Name, so two log types with the same name for one
      // system make Config fail.
      Dictionary<string, int> logTypeIDs = new Dictionary<string, int>();

      DataTable dtLogTypes = Helpers.GetIntegrationLogTypes(this.Application, this.DataAction, IntegrationSystemID);
      foreach (DataRow row in dtLogTypes.Rows)
      {
        // A DBNull Name becomes an empty key, and an ID that cannot convert becomes -1 through
        // SafeInt.
        logTypeIDs.Add(row["Name"].SafeString(), row["ID"].SafeInt());
      }

      return logTypeIDs;
    }

    /// <summary>
    /// Retrieves the IntegrationRecordMapping by IntegrationSystemID, EntityID, and RecordID
    /// </summary>
    /// <param name="IntegrationSystemID"></param>
    /// <param name="EntityID"></param>
    /// <param name="RecordID"></param>
    /// <returns></returns>
    public virtual long GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(long IntegrationSystemID, long EntityID, long RecordID)
    {
      return Helpers.GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(this.Application, this.DataAction, IntegrationSystemID, EntityID, RecordID);
    }

    /// <summary>
    /// Retrieves the IntegrationRecordMapping by IntegrationSystemID, EntityID, integration record id
    /// </summary>
    /// <param name="IntegrationSystemID"></param>
    /// <param name="EntityID"></param>
    /// <param name="RecordID"></param>
    /// <returns></returns>
    public virtual long GetIntegrationMappingIDBySystemEntityAndIntegrationRecord(long IntegrationSystemID, long EntityID, string RecordID)
    {
      return Helpers.GetIntegrationMappingIDBySystemEntityAndIntegrationRecord(this.Application, this.DataAction, IntegrationSystemID, EntityID, RecordID);
    }

    /// <summary>
    /// Retrieves the IntegrationRecordMapping Entity Object by IntegrationSystemID, EntityID, and RecordID
    /// </summary>
    /// <param name="IntegrationSystemID"></param>
    /// <param name="EntityID"></param>
    /// <param name="RecordID"></param>
    /// <returns></returns>
    public virtual ZalleviaGenericEntityBase GetIntegrationMapping(long IntegrationSystemID, long EntityID, long RecordID)
    {
      return Helpers.GetIntegrationMapping(this.Application, this.DataAction, IntegrationSystemID, EntityID, RecordID);
    }

    /// <summary>
    /// Looks the mapping up by the outside system's record id, which is a string, instead of by the
    /// Zallevia record id.
    /// </summary>
    public virtual ZalleviaGenericEntityBase GetIntegrationMappingByIntegration(long IntegrationSystemID, long EntityID, string RecordID)
    {
      return Helpers.GetIntegrationMappingByIntegrationRecord(this.Application, this.DataAction, IntegrationSystemID, EntityID, RecordID);
    }
    #endregion
  }
}
