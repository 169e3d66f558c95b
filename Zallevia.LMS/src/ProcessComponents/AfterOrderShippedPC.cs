/*
 * For a shipped or cancelled order, creates one IntegrationLog for each pairing of an order line
 * with an LMS mapping of that line's product. Each log is linked by a
 * LearningManagementSystemInteractions row to the product, order and order line, and the log's
 * Status is then set to New. Config uses the "GEObject" property or loads the order from
 * "OrderID". Run gets order lines from spGetLMSOrderDetails and each product's mappings from
 * spGetLMSIntegrationMappingsByEntityAndRecord. The first failed save throws and stops all
 * remaining pairs with FAILURE, and nothing in Run undoes the records saved before it.
 */
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Integrations.Utilities;
using Zallevia.LMS.Utilities;
using System;
using System.Collections.Generic;
using System.Data;

namespace Zallevia.LMS.ProcessComponents
{
    public class AfterOrderShippedPC : ProcessComponentBase
    {
        protected enum ResultCodes
        {
            SUCCESS,
            FAILURE,
        }

        public virtual ZalleviaGenericEntityBase GEObject { get; set; }

        /// <summary>
        /// Config
        /// </summary>
        /// <param name="ApplicationObject"></param>
        public override void Config(ZalleviaApplication ApplicationObject)
        {
            base.Config(ApplicationObject);
            GEObject = (ZalleviaGenericEntityBase)Properties.GetProperty("GEObject");
            // Fallback for callers that pass only an order ID instead of the entity itself.
            if (GEObject == null)
            {
                int orderID = 0;
                // The property is turned into a string and parsed as an int. A missing,
                // non-numeric or non-positive value, or one above 2147483647, leaves GEObject
                // null, and Run then fails.
                if (int.TryParse(Methods.SafeString(Properties.GetProperty("OrderID")), out orderID) && orderID > 0)
                {
                    GEObject = Application.GetEntityObject("Orders", orderID);
                }
            }
        }

        /// <summary>
        /// Run
        /// </summary>
        /// <returns></returns>
        public override string Run()
        {
            ResultCodes retCode = ResultCodes.SUCCESS;
            string errorMsg = string.Empty;
            try
            {
                if (GEObject != null)
                {
                    // This cast unboxes the stored value, so the value must be boxed as OrderTypes
                    // or its underlying integer type. Any other type throws InvalidCastException,
                    // which the catch turns into FAILURE.
                    OrderTypes orderTypeID = (OrderTypes)GEObject.GetValue("OrderTypeID");
                    // Exact, case-sensitive match: only a tracking number of "Skip" suppresses all
                    // logging for the order, while "skip" does not.
                    bool skipOrder = Methods.SafeString(GEObject.GetValue("ShipTrackingNum")).Equals("Skip");
                    string logType = "Subscribe";
                    // Cancellation orders log "Unsubscribe". Every other order type logs
                    // "Subscribe". The name is resolved to a log type ID separately for each
                    // integration system.
                    if (orderTypeID.Equals(OrderTypes.Cancellation))
                    {
                        logType = "Unsubscribe";
                    }
                    if (skipOrder == false)
                    {
                        DataTable orderLines = GetOrderLinesFomOrderID(GEObject.RecordID);
                        long integrationSystemID;
                        // Looked up once, because every log here links to an order line rather
                        // than to the order.
                        long entityId = this.Application.GetEntityID("OrderLines");
                        foreach (DataRow orderLineRow in orderLines.Rows)
                        {
                            DataTable mappingDataTable = GetLMSIntegrationMappingsByEntityAndRecord(this.Application.GetEntityID("Products"), Methods.SafeLong(orderLineRow["ProductID"]));
                            foreach (DataRow dr in mappingDataTable.Rows)
                            {
                                // SafeInt reads the ID, which is then widened into the long
                                // variable used for the log and for the log type lookup.
                                integrationSystemID = Methods.SafeInt(dr["IntegrationSystemID"]);               
                                Dictionary<string, object> parameterIntegrationLog = new Dictionary<string, object>();
                                parameterIntegrationLog.Add("IntegrationSystemID", integrationSystemID);
                                parameterIntegrationLog.Add("LinkedEntityRecordID", Methods.SafeLong(orderLineRow["ID"]));
                                parameterIntegrationLog.Add("LinkedEntityID", entityId);
                                parameterIntegrationLog.Add("DateGenerated", DateTime.Now);
                                // The mapping ID is passed as the raw cell value, unlike the other
                                // IDs, which go through Safe conversions.
                                parameterIntegrationLog.Add("RecordMappingID", dr["ID"]);
                                parameterIntegrationLog.Add("LogTypeID", Helpers.GetIntegrationLogTypeID(this.Application, this.DataAction, integrationSystemID, logType));
                                // The log starts with an empty Status and is set to New only after
                                // its interaction row saves. A log left empty therefore marks a
                                // pair whose interaction save or status update failed.
                                parameterIntegrationLog.Add("Status", string.Empty);
                                var (integrationLogSaved, integrationLogID, integrationLogErrorMsg) = Helpers.CreateUpdateRecord(this.Application, "IntegrationLog", parameterIntegrationLog);
                                if (integrationLogSaved)
                                {
                                    // Record ID -1 is passed here. The values set below become the
                                    // interaction row that ties the log to this product, order and
                                    // order line.
                                    ZalleviaGenericEntityBase learningManagementSystemInteractionsGE = this.Application.GetEntityObject("LearningManagementSystemInteractions", -1);
                                    learningManagementSystemInteractionsGE.SetValue("IntegrationLog", integrationLogID);
                                    learningManagementSystemInteractionsGE.SetValue("ProductID", Methods.SafeLong(orderLineRow["ProductID"]));
                                    learningManagementSystemInteractionsGE.SetValue("OrderID", GEObject.RecordID);
                                    learningManagementSystemInteractionsGE.SetValue("OrderLineID", Methods.SafeLong(orderLineRow["ID"]));
                                    if (!(learningManagementSystemInteractionsGE.Save(false, ref errorMsg)))
                                    {
                                        throw new Exception(string.Format("Failed to save LearningManagementSystemInteractions for Order ID '{0}' and order Line ID '{1}'. Error: {2}", GEObject.RecordID, orderLineRow["ID"].ToString(), errorMsg));
                                    }
                                    // The same dictionary is reused. Clearing it makes the update
                                    // send only Status, leaving the other log fields untouched.
                                    parameterIntegrationLog.Clear();
                                    parameterIntegrationLog.Add("Status", Status.New.ToString());
                                    // This overload takes integrationLogID, so it updates the log
                                    // created above instead of creating a second one.
                                    var (statusSaved, _, statusErrorMsg) = Helpers.CreateUpdateRecord(this.Application, "IntegrationLog", integrationLogID, parameterIntegrationLog);
                                    if (!statusSaved)
                                    {
                                        throw new Exception(string.Format("Failed to set Integration Log ID {0} to New. Error: {1}", integrationLogID, statusErrorMsg));
                                    }
                                }
                                else
                                {
                                    throw new Exception(string.Format("Failed to save Integration Log for Order Line ID {0}. Error: {1}", Methods.SafeLong(orderLineRow["ID"]), integrationLogErrorMsg));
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
                ExceptionManager.Publish(ex);
                retCode = ResultCodes.FAILURE;
            }
            return retCode.ToString();
        }
        /// <summary>
        /// Builds a "database..procedure" name from the IntegrationSystem entity's base database
        /// and passes both IDs as BigInt. Run gives it the Products entity ID and a line's
        /// ProductID, and reads the ID and IntegrationSystemID columns of each returned row.
        /// </summary>
        private DataTable GetLMSIntegrationMappingsByEntityAndRecord(long EntityID, long RecordID)
        {
            string qualifiedCommand = this.Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetLMSIntegrationMappingsByEntityAndRecord";
            var sqlParams = new IDataParameter[]
             {
                        DataAction.GetDataParameter("EntityID", SqlDbType.BigInt, EntityID),
                        DataAction.GetDataParameter("RecordID", SqlDbType.BigInt, RecordID)
             };
            return DataAction.GetDataTableParametrized(qualifiedCommand, CommandType.StoredProcedure, sqlParams);
        }
        /// <summary>Gets the Order Details on the given Order</summary>
        /// <param name="OrderID">The ID of the Order record</param>
        /// <returns>The System.Data.DataTable object.</returns>
        public virtual DataTable GetOrderLinesFomOrderID(long OrderID)
        {
            // Uses the Orders entity's base database. Run reads the ID and ProductID columns of
            // each returned line.
            string qualifiedCommand = this.Application.GetEntityBaseDatabase("Orders") + ".." + "spGetLMSOrderDetails";
            var sqlParams = new IDataParameter[]
             {
                        DataAction.GetDataParameter("OrderID", SqlDbType.BigInt, OrderID)
             };
            return DataAction.GetDataTableParametrized(qualifiedCommand, CommandType.StoredProcedure, sqlParams);
        }
    }
}
