/*
 * Writes one IntegrationLog of type "Credit" that stores Payload as the request, linked to the
 * Persons entity, for the system named by the "LMSSystemID" property. No Config override is used,
 * so both values are read from Properties at the moment Run touches them. A missing property
 * throws ArgumentNullException inside Run's try, which is published and returns FAILURE.
 */
using System;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Integrations.Utilities;
using System.Collections.Generic;
using Zallevia.Framework.ExceptionManagement;

namespace Zallevia.LMS.ProcessComponents
{
    public class CreateCreditRecordPC : ProcessComponentBase
    {
        protected enum ResultCodes
        {
            SUCCESS,
            FAILURE,
        }

        public virtual string Payload
        {
            get
            {
                // Only a null entry throws. Properties is cast to ZalleviaCollection on every
                // read.
                return Methods.SafeString(((ZalleviaCollection)Properties)["Payload"] ?? throw new ArgumentNullException("Payload"));
            }
        }

        public virtual int IntegrationSystemID
        {
            get
            {
                // Read from the "LMSSystemID" key, not from a key named IntegrationSystemID.
                return Methods.SafeInt(((ZalleviaCollection)Properties)["LMSSystemID"] ?? throw new ArgumentNullException("LMSSystemID"));
            }
        }

        /// <summary>
        /// Run
        /// </summary>
        /// <returns></returns>
        public override string Run()
        {
            ResultCodes retCode = ResultCodes.SUCCESS;
            try
            {
                Dictionary<string, object> parameterIntegrationLog = new Dictionary<string, object>();
                parameterIntegrationLog.Add("IntegrationSystemID", IntegrationSystemID);
                parameterIntegrationLog.Add("Request", Payload);
                // Only the entity is linked. No LinkedEntityRecordID is set on this log.
                parameterIntegrationLog.Add("LinkedEntityID", this.Application.GetEntityID("Persons"));
                parameterIntegrationLog.Add("DateGenerated", DateTime.Now);
                // DateGenerated and DateSent each call DateTime.Now, so the two can differ
                // slightly.
                parameterIntegrationLog.Add("DateSent", DateTime.Now);
                // The IntegrationSystemID getter runs again here and re-reads the property.
                parameterIntegrationLog.Add("LogTypeID", Helpers.GetIntegrationLogTypeID(this.Application, this.DataAction, IntegrationSystemID, "Credit"));
                var (integrationLogSaved, integrationLogID, integrationLogErrorMsg) = Helpers.CreateUpdateRecord(this.Application, "IntegrationLog", parameterIntegrationLog);
                if (!integrationLogSaved)
                {
                    throw new Exception("Failed to save Integration Log for Credit. Error: " + integrationLogErrorMsg);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                retCode = ResultCodes.FAILURE;
            }
            return retCode.ToString();
        }
    }
}
