/*
 * Stamps DateUpdated on every integration record mapping of the product named by the saved
 * entity's ProductID, so each mapping is saved again. Config takes the entity from the pipeline's
 * "GEObject" property. Run then reads the product's mappings through
 * Helpers.GetAllIntegrationMappings and re-saves them one at a time. A failed mapping save is
 * published and the loop goes on. A null entity, or any exception, is published and turns the
 * result into "FAILURE".
 */
using System;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Integrations.Utilities;
using System.Data;

namespace Zallevia.LMS.ProcessComponents
{
    public class AfterClassSavedPC:ProcessComponentBase
    {
        /// <summary>
        /// Run returns the name of one of these values as its result string, either "SUCCESS" or
        /// "FAILURE".
        /// </summary>
        protected enum ResultCodes
        {
            SUCCESS,
            FAILURE,
        }

        /// <summary>
        /// Set by Config and read by Run. Run treats null as a failure rather than a no-op.
        /// </summary>
        public virtual ZalleviaGenericEntityBase GEObject { get; set; }

        /// <summary>
        /// Config
        /// </summary>
        /// <param name="ApplicationObject"></param>
        public override void Config(ZalleviaApplication ApplicationObject)
        {
            base.Config(ApplicationObject);
            // A property holding some other type makes this cast throw here in Config, outside
            // Run's try/catch. A missing property leaves GEObject null.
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
                    long productID = Methods.SafeLong(GEObject.GetValue("ProductID"));
                    // A ProductID of zero or less skips the lookup, and Run still reports SUCCESS.
                    if (productID > 0)
                    {
                        DataTable mappingDataTable = Helpers.GetAllIntegrationMappings(this.Application, this.DataAction, this.Application.GetEntityID("Products"), productID);
                        foreach (DataRow dr in mappingDataTable.Rows)
                        {
                            // Cleared for each row so that error text from an earlier mapping is
                            // not carried into the next save.
                            errorMsg = string.Empty;
                            ZalleviaGenericEntityBase mappingGE = this.Application.GetEntityObject("IntegrationRecordMapping", Methods.SafeLong(dr["ID"]));
                            mappingGE.SetValue("DateUpdated", DateTime.Now);
                            // A failed save is only published. The loop continues and retCode
                            // stays SUCCESS, so one bad mapping does not fail the run.
                            if (!(mappingGE.Save(false, ref errorMsg)))
                            {
                                ExceptionManager.Publish(new Exception(string.Format("LMS:AfterClassSaved: Failed to update the mapping record ID {0} so record gets updated in integration system", Methods.SafeLong(dr["ID"]))));
                            }
                        }
                    }
                }
                else
                {
                    // Thrown inside the try, so it ends up in the catch below and produces
                    // FAILURE.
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

    }
}
