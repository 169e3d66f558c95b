/*
 * Turns a record that carries integration mapping fields into a new integration log entry. Config
 * takes that record from the pipeline properties, and Run reads its system ID, skip flag, external
 * record ID, linked entity and local record ID. When the record is not skipped and names a
 * positive system, the system's attributes decide whether the linked entity's name is on a
 * comma-separated allow list; if that attribute is absent, every entity passes. An allowed entity
 * gets an IntegrationLog record with status New, typed as a product create when the external ID is
 * empty and as a product update otherwise. Any exception is published and reported as FAILURE.
 */
using System;
using System.Collections.Generic;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Integrations.Utilities;
using Zallevia.LMS.Utilities;
using Zallevia.Framework;
using System.Linq;

namespace Zallevia.LMS.ProcessComponents
{
    /// <summary>
    /// Zallevia.Framework.BusinessLogic.ProcessPipeline.ProcessComponentBase
    /// </summary>
    public class AfterMappingSavedPC : Zallevia.Framework.BusinessLogic.ProcessPipeline.ProcessComponentBase
    {
        /// <summary>
        /// Run returns the name of one of these values, so the pipeline receives the text SUCCESS
        /// or FAILURE rather than the number.
        /// </summary>
        protected enum ResultCodes
        {
            SUCCESS = 0,
            FAILURE = 1
        }

        /// <summary>
        /// Set by Config from the pipeline property named GEObject; if it is still null, Run
        /// reports FAILURE.
        /// </summary>
        public virtual Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase GEObject { get; set; }


        /// <summary>
        /// Config method provides a hook to get the ZalleviaApplication Object and any other future configuration that may be needed from the PLE Driver.
        /// </summary>
        /// <param name="ApplicationObject">ZalleviaApplication Object from the PLE Driver</param>
        public override void Config(ZalleviaApplication ApplicationObject)
        {
            base.Config(ApplicationObject); //calls default config method from base of class
            // The cast throws if the property holds some other type.
            GEObject = (ZalleviaGenericEntityBase)Properties.GetProperty("GEObject");
        }

        public override string Run()
        {
            ResultCodes retCode = ResultCodes.SUCCESS;
            string errorMessage = string.Empty;
            try
            {
                if (GEObject != null)
                {
                    int integrationSystemID = GEObject.GetValue("IntegrationSystemID").SafeInt();
                    bool skip = GEObject.GetValue("Skip").SafeBool();
                    string integrationRecordId = GEObject.GetValue("IntegrationRecordID").SafeString();
                    bool LogSaved = false;
                    long linkedEntityID = GEObject.GetValue("LinkedEntityID").SafeLong();
                    long zalleviaRecordID = GEObject.GetValue("ZalleviaRecordID").SafeLong();
                    bool AllowEntityForMapping = false;
                    // A skipped record, or a system ID of zero or below, ends Run with SUCCESS and
                    // writes nothing.
                    if (!skip && integrationSystemID > 0)
                    {
                        Dictionary<string, string> systemAttributes = Helpers.GetIntegrationSystemAttributes(Application, DataAction, integrationSystemID);
                        if (systemAttributes.ContainsKey("mappingEntitiesToProcess"))
                        {
                            // The list is split on commas without trimming, so with the value
                            // "Products, Courses" the name "Products" matches but "Courses" does
                            // not, because the second entry keeps its leading space.
                            if (systemAttributes["mappingEntitiesToProcess"].Split(',').ToList().Contains(Application.GetEntityName(linkedEntityID)))
                            {
                                AllowEntityForMapping = true;
                            }
                        }
                        else
                        {
                            AllowEntityForMapping = true; //if the attribute is not set, all entities will be allowed
                        }
                        if (AllowEntityForMapping)
                        {
                            long mappingID = Helpers.GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(Application, DataAction,
                                                                                                   integrationSystemID,
                                                                                                   linkedEntityID,
                                                                                                   zalleviaRecordID);
                            //Build a set of values for the new Integration Log
                            Dictionary<string, object> parameterIntegrationLog = new Dictionary<string, object>();

                            parameterIntegrationLog.Add("IntegrationSystemID", integrationSystemID);
                            parameterIntegrationLog.Add("LinkedEntityRecordID", zalleviaRecordID);
                            parameterIntegrationLog.Add("LinkedEntityID", linkedEntityID);
                            // Local server time is stored, not UTC.
                            parameterIntegrationLog.Add("DateGenerated", System.DateTime.Now);
                            parameterIntegrationLog.Add("Status", Utilities.Status.New.ToString());
                            // An empty or null external ID makes the log a create; any non-empty
                            // value makes it an update.
                            if (string.IsNullOrEmpty(integrationRecordId))
                            {
                                parameterIntegrationLog.Add("LogTypeID", Helpers.GetIntegrationLogTypeID(Application, DataAction, integrationSystemID, "ProductCreate"));
                            }
                            else
                            {
                                parameterIntegrationLog.Add("LogTypeID", Helpers.GetIntegrationLogTypeID(Application, DataAction, integrationSystemID, "ProductUpdate"));

                            }

                            var (success, iLogID, saveError) = Helpers.CreateUpdateRecord(Application, "IntegrationLog", parameterIntegrationLog);
                            LogSaved = success;
                            errorMessage = saveError;


                            //Save Integration Log
                            if (!LogSaved)
                            {
                                // Throwing here lands in the catch below, which publishes the
                                // message with the helper's error text and sets FAILURE.
                                throw new Exception(String.Format("Failed to save Integration Log for Product ID {0}. Error: {1}", zalleviaRecordID, errorMessage));
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("ProcessFlow: GEObject is null.");
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the two thrown above, is published and swallowed
                // here, so the pipeline gets a FAILURE string instead of an exception.
                ExceptionManager.Publish(ex);
                retCode = ResultCodes.FAILURE;
            }

            return retCode.ToString();

        }
    }
}
