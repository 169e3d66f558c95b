/*
 * Stamps DateUpdated on the integration record mappings of a product when the product itself is
 * saved or when an entity carrying a ProductID is saved. On a product save, each mapping's
 * integration system attributes are read. If stopDoubleSendOnMeetingProduct is true and
 * spGetMeetingIDFromProductID returns a positive value for the product, that mapping is left
 * untouched. A failed mapping save is published without stopping the loop. A null entity or a
 * thrown exception yields FAILURE.
 */
using System;
using System.Data;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Integrations.Utilities;
using Newtonsoft.Json;

namespace Zallevia.LMS.ProcessComponents
{
    public class AfterProductSavedPC : ProcessComponentBase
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
                    DataTable integrationMappings = null;
                    // A product save uses the product's own RecordID. Any other entity supplies
                    // the product through its ProductID field, converted with SafeInt.
                    if (GEObject.EntityID.Equals(this.Application.GetEntityID("Products")))
                    {
                        integrationMappings = Helpers.GetAllIntegrationMappings(this.Application, this.DataAction, GEObject.EntityID, GEObject.RecordID);
                    }
                    else
                    {
                        integrationMappings = Helpers.GetAllIntegrationMappings(this.Application, this.DataAction, this.Application.GetEntityID("Products"), Methods.SafeInt(GEObject.GetValue("ProductID")));
                    }
                    // No mappings, or a null table, means nothing is stamped and Run still returns
                    // SUCCESS.
                    if (integrationMappings != null && integrationMappings.Rows.Count>0)
                    {
                        bool flipUpdateRecord = true;
                        foreach (DataRow dr in integrationMappings.Rows)
                        {
                            // Reset for each row so that a skip decided for one mapping does not
                            // suppress the next.
                            flipUpdateRecord = true;
                            if (GEObject.EntityID.Equals(this.Application.GetEntityID("Products")))
                            {
                                int integrationSystemID = Methods.SafeInt(dr["IntegrationSystemID"]);
                                // Attributes are fetched again for every row, even when several
                                // mappings share one integration system.
                                var integrationSystemAttributes = Helpers.GetIntegrationSystemAttributes(Application, DataAction, integrationSystemID);
                                string attributeStopDoubleSendOnMeetingProduct = null;
                                bool stopDoubleSendOnMeetingProduct = false;
                                // If the attribute is absent, the flag stays false, so the mapping
                                // is stamped.
                                if (integrationSystemAttributes.TryGetValue("stopDoubleSendOnMeetingProduct", out attributeStopDoubleSendOnMeetingProduct))
                                {
                                    stopDoubleSendOnMeetingProduct = Methods.SafeBool(attributeStopDoubleSendOnMeetingProduct);
                                }
                                // The && stops the stored procedure from running unless the flag
                                // is set. For example, with the flag "true" and the procedure
                                // returning 42, the mapping is skipped; a return of 0 stamps it.
                                if (stopDoubleSendOnMeetingProduct && CheckIfProductIsMeeting(GEObject.RecordID)>0)
                                {
                                    flipUpdateRecord = false;
                                }
                            }
                            if (flipUpdateRecord)
                            {
                                errorMsg = string.Empty;
                                ZalleviaGenericEntityBase mappingGE = this.Application.GetEntityObject("IntegrationRecordMapping", Methods.SafeLong(dr["ID"]));
                                mappingGE.SetValue("DateUpdated", DateTime.Now);
                                if (!(mappingGE.Save(false, ref errorMsg)))
                                {
                                    // The published message carries only the mapping ID, and
                                    // retCode stays SUCCESS.
                                    ExceptionManager.Publish(new Exception(string.Format("Failed to update the mapping record ID {0} so record gets updated in integration system", Methods.SafeLong(dr["ID"]))));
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
        /// Returns the procedure's scalar result through SafeInt. The caller only tests whether it
        /// is greater than zero.
        /// </summary>
        private int CheckIfProductIsMeeting(long productId)
        {
            string qualifiedCommand = this.Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + "spGetMeetingIDFromProductID";
            var sqlParams = new IDataParameter[]
             {
                        DataAction.GetDataParameter("ProductID", SqlDbType.BigInt, productId)
             };
            return Methods.SafeInt(DataAction.ExecuteScalarParametrized(qualifiedCommand, CommandType.StoredProcedure, sqlParams));
        }
    }
}
