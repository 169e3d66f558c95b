/*
 * Sends one queued integration log entry to a learning management system connector and records the
 * outcome on that log. Config takes the log entity from the pipeline properties; Run requires a
 * positive system ID and acts only when the system's integrationType attribute is LMS and the
 * log's status is Sent. It builds the connector from the class, object and assembly names stored
 * for the system, then calls the product, order or credit method chosen by the log type. After
 * that it stores the status, request, response and timestamps on the log. Once that save succeeds,
 * product and order logs are linked to their mapping record, and a product create also writes the
 * returned external ID onto the mapping. Exceptions are published and reported as FAILURE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.LMS.Classes;
using Zallevia.Integrations.Utilities;
using Zallevia.LMS.Utilities;
using Zallevia.Framework;
using System.Linq;

namespace Zallevia.LMS.ProcessComponents
{
    /// <summary>
    /// Zallevia.Framework.BusinessLogic.ProcessPipeline.ProcessComponentBase
    /// </summary>
    public class ProcessInteractionRecordPC : Zallevia.Framework.BusinessLogic.ProcessPipeline.ProcessComponentBase
    {
        /// <summary>
        /// Run returns the name of one of these values as its result string.
        /// </summary>
        protected enum ResultCodes
        {
            SUCCESS = 0,
            FAILURE = 1
        }

        public virtual Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase GEObject { get; set; }

        /// <summary>
        /// These are filled from the log during Run and read again by the mapping steps of the same
        /// Run; OrderID and OrderLineID are set only for subscribe and unsubscribe logs.
        /// </summary>
        public virtual long IntegrationSystemID { get; set; }
        public virtual int OrderID { get; set; }
        public virtual int OrderLineID { get; set; }
        public virtual int LinkedRecordID { get; set; }


        /// <summary>
        /// Config method provides a hook to get the ZalleviaApplication Object and any other future configuration that may be needed from the PLE Driver.
        /// </summary>
        /// <param name="ApplicationObject">ZalleviaApplication Object from the PLE Driver</param>
        public override void Config(ZalleviaApplication ApplicationObject)
        {
            base.Config(ApplicationObject); //calls default config method from base of class
            GEObject = (ZalleviaGenericEntityBase)Properties.GetProperty("GEObject");
        }

        public override string Run()
        {
            ResultCodes retCode = ResultCodes.SUCCESS;
            string errorMessage = string.Empty;
            bool isLMSValid = false;
            try
            {
                if (GEObject != null)
                {
                    //Before continuing to process this record, integration should be setup and it need to be an LMS integration
                    IntegrationSystemID = GEObject.GetValue("IntegrationSystemID").SafeLong();
                    // The record ID is narrowed to int because the connector's Product method and
                    // the product mapping lookup both use it.
                    LinkedRecordID = GEObject.GetValue("LinkedEntityRecordID").SafeInt();
                    // A bad system ID fails before any lookup, as an ArgumentException that the
                    // catch below turns into FAILURE.
                    if (IntegrationSystemID <= 0)
                    {
                        throw new ArgumentException(string.Format("ProcessSyncRecordPC: Invalid Integration System: {0}", IntegrationSystemID), "IntegrationSystemID");
                    }
                    Dictionary<string, string> systemAttributes = Helpers.GetIntegrationSystemAttributes(Application, DataAction, IntegrationSystemID);
                    string integrationType = "";
                    // When the key is absent, TryGetValue returns false and the && stops before
                    // Equals runs. The comparison is case-sensitive, so "lms" does not qualify.
                    if (systemAttributes.TryGetValue("integrationType", out integrationType) && integrationType.Equals("LMS"))
                    {
                        isLMSValid = true;
                    }

                    // A system that is not LMS leaves the log untouched and Run returns SUCCESS.
                    if (isLMSValid)
                    {
                        string status = GEObject.GetValue("Status").SafeString();
                        // Logs in any status other than Sent are skipped, and Run still returns
                        // SUCCESS.
                        if (status.Equals(Utilities.Status.Sent.ToString()))
                        {
                            // Starts as a fresh response, so the status and save steps below still
                            // have an object when the log type matches no branch or its ID guard
                            // fails.
                            ResponseBase res = new ResponseBase();

                            // Set in memory only; it is persisted by the save further down
                            // together with the result.
                            GEObject.SetValue("DateSent", DateTime.Now);

                            //Get the appropriate implementation of the connector class
                            Interface.ILearningManagementSystem linkedConnector = GetLMSIntegration(IntegrationSystemID);

                            //Depending upon the Log Type, call appropriate method from the connetor
                            string logType = GEObject.GetValue("LogType").SafeString();

                            //get the InteractionID, this is needed to check updtes status on sub,unsub
                            long InteractionID = GetLinkedRecordByIntegrationLogID(IntegrationSystemID, GEObject.RecordID);
                            // The interaction record is loaded for every log type and later passed
                            // to ProcessResponse, even for product and credit logs.
                            ZalleviaGenericEntityBase linkedInteractionObject = Application.GetEntityObject("LearningManagementSystemInteractions", InteractionID);


                            // Log type names are compared case-sensitively. ProductCreate and
                            // ProductUpdate are the same names AfterMappingSavedPC uses when it
                            // creates logs.
                            if (logType.Equals("ProductCreate") || logType.Equals("ProductUpdate"))
                            {
                                if (LinkedRecordID > 0)
                                {
                                    // The log type is passed through so the connector can tell a
                                    // create from an update.
                                    res = linkedConnector.Product(LinkedRecordID, logType);
                                }
                            }
                            else if (logType.Equals("Subscribe") || logType.Equals("Unsubscribe"))
                            {
                                if (InteractionID > 0) //Only call the connector method if the log actually applies to an interaction record
                                {
                                    // Order and line IDs come from the interaction record, not
                                    // from the log. They are kept in properties because the order
                                    // mapping lookup after the save needs OrderLineID.
                                    OrderID = linkedInteractionObject.GetValue("OrderID").SafeInt();
                                    OrderLineID = linkedInteractionObject.GetValue("OrderLineID").SafeInt();
                                    res = linkedConnector.Order(OrderID, OrderLineID, logType);
                                }
                            }
                            else if (logType.Equals("Credit"))
                            {
                                // Credit receives the log's own record ID rather than a linked
                                // record ID.
                                res = linkedConnector.Credit(GEObject.RecordID.SafeInt());
                            }

                            if (res.success)
                                GEObject.SetValue("Status", Utilities.Status.Success.ToString());
                            else
                                GEObject.SetValue("Status", Utilities.Status.Error.ToString());

                            // The connector receives the response together with the log and
                            // interaction objects; any values it sets on GEObject are included in
                            // the save below.
                            linkedConnector.ProcessResponse(logType, res, GEObject, linkedInteractionObject);

                            GEObject.SetValue("Request", res.request);
                            GEObject.SetValue("Response", res.message);
                            GEObject.SetValue("DateResponseReceived", DateTime.Now);

                            // A failed save is published and sets FAILURE, and it also skips every
                            // mapping update below.
                            if (!GEObject.Save(false, ref errorMessage))
                            {
                                ExceptionManager.Publish(new Exception(errorMessage));
                                retCode = ResultCodes.FAILURE;
                            }
                            else
                            {
                                if (logType.Equals("ProductCreate") || logType.Equals("ProductUpdate"))
                                {
                                    // Finds the mapping for this system, the Products entity and
                                    // the product record ID taken from the log.
                                    long MappingID = Helpers.GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(Application,
                                        DataAction,
                                        IntegrationSystemID,
                                        Application.GetEntityID("Products"),
                                        LinkedRecordID);

                                    // Only a create writes the external ID returned by the
                                    // connector onto the mapping; an update only links the
                                    // existing mapping to the log.
                                    if (logType.Equals("ProductCreate"))
                                    {
                                        ZalleviaGenericEntityBase mappingObject = Application.GetEntityObject("IntegrationRecordMapping", MappingID);
                                        mappingObject.SetValue("IntegrationRecordID", res.externalID);
                                        mappingObject.SetValue("DateUpdated", System.DateTime.Now);
                                        // AfterMappingSavedPC creates no log for a record whose
                                        // Skip flag is true, and the mapping is saved in that
                                        // state. The flag is then cleared by
                                        // UncheckRecordMappingFlag through a stored procedure
                                        // instead of another entity Save.
                                        mappingObject.SetAddValue("Skip", true);
                                        if (!mappingObject.Save(false, ref errorMessage))
                                        {
                                            ExceptionManager.Publish(new Exception(errorMessage));
                                            retCode = ResultCodes.FAILURE;
                                        }
                                        else
                                        {
                                            // Runs only after the mapping save succeeded; the log
                                            // is then saved a second time so that it points at
                                            // this mapping.
                                            UncheckRecordMappingFlag(mappingObject.RecordID);
                                            GEObject.SetValue("RecordMappingID", mappingObject.RecordID);
                                            if (!GEObject.Save(false, ref errorMessage))
                                            {
                                                // A failure to link the log is published but leaves
                                                // the result as SUCCESS.
                                                ExceptionManager.Publish(new Exception(string.Format("Failed to set the integration mapping ID of {0} on Integration Log ID {1}. Error: {2}", mappingObject.RecordID, GEObject.RecordID, errorMessage)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        GEObject.SetValue("RecordMappingID", MappingID);
                                        if (!GEObject.Save(false, ref errorMessage))
                                        {
                                            ExceptionManager.Publish(new Exception(string.Format("Failed to set the integration mapping ID of {0} on Integration Log ID {1}. Error: {2}", MappingID, GEObject.RecordID, errorMessage)));
                                        }
                                    }
                                }
                                else if (logType.Equals("Subscribe") || logType.Equals("Unsubscribe"))
                                {
                                    // Order logs are matched through the OrderLines entity, using
                                    // the line ID read from the interaction record.
                                    long MappingID = Helpers.GetIntegrationMappingIDBySystemEntityAndZalleviaRecord(Application,
                                        DataAction,
                                        IntegrationSystemID,
                                        Application.GetEntityID("OrderLines"),
                                        OrderLineID);
                                    // If no mapping is found, the log's RecordMappingID keeps its
                                    // current value.
                                    if (MappingID > 0)
                                    {
                                        GEObject.SetValue("RecordMappingID", MappingID);
                                        if (!GEObject.Save(false, ref errorMessage))
                                        {
                                            ExceptionManager.Publish(new Exception(string.Format("Failed to set the integration mapping ID of {0} on Integration Log ID {1}. Error: {2}", MappingID, GEObject.RecordID, errorMessage)));
                                        }
                                    }
                                }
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
                // All exceptions, including the two thrown above, end here as a published error
                // and a FAILURE result.
                ExceptionManager.Publish(ex);
                retCode = ResultCodes.FAILURE;
            }

            return retCode.ToString();
        }

        /// <summary>
        /// Reads the class, object and assembly names from the first row of the system's
        /// information and creates the connector through the application repository. It then
        /// configures the connector with this system ID. Returns null when the lookup has no rows
        /// or no instance is created; an object that does not implement the interface makes the
        /// cast throw.
        /// </summary>
        public virtual Interface.ILearningManagementSystem GetLMSIntegration(long IntegrationSystemID)
        {

            DataTable dt;
            Interface.ILearningManagementSystem connector = null;

            //Lookup integration system and integration system type info
            dt = Helpers.GetIntegrationSystemInformation(Application, DataAction, IntegrationSystemID);

            //determine the kind of object to return
            if (dt != null && dt.Rows.Count > 0)
            {
                string className = dt.Rows[0]["ClassName"].SafeString();
                string objectName = dt.Rows[0]["ObjectName"].SafeString();
                string assemblyName = dt.Rows[0]["AssemblyName"].SafeString();

                //the Run method handles creating the appropriate type of connector based
                //on the integration system -- create a copy of the connector object
                object linkedInstance = Application.CreateInstanceFromRepository(objectName, assemblyName, className);

                //initialize the connector and return it
                if (linkedInstance != null)
                {
                    connector = (Interface.ILearningManagementSystem)linkedInstance;
                    connector.Config(Application, IntegrationSystemID);
                }
            }

            return connector;
        }

        public long GetLinkedRecordByIntegrationLogID(long IntegrationSystemID, long IntegrationLogID)
        {
            // The ".." form names the procedure in the IntegrationSystem entity's base database
            // under the default schema.
            string sql = Application.GetEntityBaseDatabase("IntegrationSystem") + "..spGetLinkedRecordByIntegrationLogID";
            IDataParameter[] parameters = new IDataParameter[]
                                          {
                                            DataAction.GetDataParameter("IntegrationLogID", SqlDbType.BigInt, IntegrationLogID),
                                            DataAction.GetDataParameter("IntegrationSystemID", SqlDbType.BigInt, IntegrationSystemID)
                                          };

            // Run treats a result of zero or less as meaning that no interaction is linked to the
            // log.
            return DataAction.ExecuteScalarParametrized(sql, CommandType.StoredProcedure, parameters).SafeLong();
        }

        /// <summary>
        /// Sets Skip to false on the mapping with the given ID by calling a stored procedure
        /// directly, without loading or saving the entity.
        /// </summary>
        private void UncheckRecordMappingFlag(long recordID)
        {
            //Update and uncheck the Skip flag on the mapping record
            string sql = Application.GetEntityBaseDatabase("IntegrationSystem") + "..spUpdateIntegrationRecordMapping";
            IDataParameter[] parameters = new IDataParameter[]
                                          {
                                            DataAction.GetDataParameter("ID", SqlDbType.BigInt, recordID),
                                            DataAction.GetDataParameter("Skip", SqlDbType.Bit, false)
                                          };
            // The call's result is not checked.
            DataAction.ExecuteNonQueryParametrized(sql, CommandType.StoredProcedure, parameters);
        }
    }
}
