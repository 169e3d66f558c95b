/*
 * Contract for a pluggable integration system: Config receives the application and a system id,
 * and the object then answers lookups of its attributes, log type ids and record mappings, keyed
 * either by Zallevia record id or by the outside system's string id.
 */
using System;
using System.Collections.Generic;

using Zallevia.Framework.Application;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.BusinessLogic.GenericEntity;

namespace Zallevia.Integrations.Interface
{
   public interface IIntegrationSystem
    {
        ZalleviaApplication Application { get; set; }

        DataAction DataAction { get; set; }

      void Config(ZalleviaApplication ZalleviaApplication, long IntegrationSystemID);
 
      Dictionary<string, string> GetIntegrationSystemAttributes(long IntegrationSystemID);

      /// <summary>
      /// In IntegrationSystemBase this reads the table that Config cached, so Config must run
      /// first; an unknown type returns -1.
      /// </summary>
      long GetIntegrationLogTypeID(string Type);

      Dictionary<string, int> GetIntegrationLogTypes(long IntegrationSystemID);

      long GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(long IntegrationSystemID, long EntityID, long RecordID);

      long GetIntegrationMappingIDBySystemEntityAndIntegrationRecord(long IntegrationSystemID, long EntityID, string RecordID);

      ZalleviaGenericEntityBase GetIntegrationMapping(long IntegrationSystemID, long EntityID, long RecordID);

      ZalleviaGenericEntityBase GetIntegrationMappingByIntegration(long IntegrationSystemID, long EntityID, string RecordID);
    }
}
