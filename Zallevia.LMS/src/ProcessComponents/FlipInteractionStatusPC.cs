/*
 * Moves the entity passed as "GEObject" from Status New to Sent and saves it. Any other status is
 * left as it is, and the run still returns SUCCESS. A failed save throws with the save's error
 * text, which is published and yields FAILURE.
 */
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Integrations.Utilities;
using Zallevia.LMS.Utilities;
using System;

namespace Zallevia.LMS.ProcessComponents
{
    public class FlipInteractionStatusPC : ProcessComponentBase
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
                    // Compared exactly with the enum name, so a stored "new" or " New" is not
                    // flipped.
                    if (Methods.SafeString(GEObject.GetValue("Status")).Equals(Status.New.ToString()))
                    {
                        GEObject.SetValue("Status", Status.Sent.ToString());
                        if (!GEObject.Save(false, ref errorMsg))
                        {
                            // errorMsg becomes the exception message, so the published error shows
                            // the save's own text.
                            throw new Exception(errorMsg);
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
    }
}
