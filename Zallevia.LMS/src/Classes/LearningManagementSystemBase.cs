/*
 * A base for LMS integrations that subclasses override. Credit, Product and Order return a new
 * ResponseBase, which reports failure. CreateEducationUnitRecord, UpdateClassRegistration and
 * UpdateMeetingRegistration return an empty string, meaning no error. GetLMSErrors loads an
 * error-code dictionary from a stored procedure. ProcessResponse, after a successful Subscribe or
 * Unsubscribe, copies the response's extraData onto the interaction entity and saves it.
 */
using System.Data;
using Zallevia.Integrations;
using System.Collections.Generic;
using Zallevia.Integrations.Utilities;
using Zallevia.Framework.Application;
using Zallevia.LMS.Interface;

namespace Zallevia.LMS.Classes
{
    public class LearningManagementSystemBase : IntegrationSystemBase, ILearningManagementSystem
    {
        /// <summary>
        /// Error-code lookup that subclasses fill, for example from GetLMSErrors during
        /// configuration. It is null until something assigns it.
        /// </summary>
        public virtual Dictionary<string, string> errorList { get; set; }
        /// <summary>
        /// The default returns a ResponseBase whose success is false and whose message is empty, so
        /// callers see a failure unless a subclass overrides this.
        /// </summary>
        public virtual ResponseBase Credit(int interactionID)
        {
            ResponseBase responseBase = new ResponseBase();

            return responseBase;
        }

        public virtual ResponseBase Product(int productId, string type)
        {
            ResponseBase responseBase = new ResponseBase();

            return responseBase;
        }

        public virtual ResponseBase Order(int orderId, int orderLineId, string type)
        {
            ResponseBase responseBase = new ResponseBase();

            return responseBase;
        }

        /// <summary>
        /// An empty return means no error. The CrowdWisdomLMS override follows the same convention.
        /// </summary>
        public virtual string CreateEducationUnitRecord(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, int PersonID, int MeetingRegistrationID, int ClassRegistrationID, bool useOrders, int LogTypeID)
        {
            return string.Empty;
        }

        public virtual string UpdateClassRegistration(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, int PersonID, int ClassRegistrationID)
        {
            return string.Empty;
        }

        public virtual string UpdateMeetingRegistration(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, int PersonID, int MeetingRegistrationID, int ClassRegistrationID)
        {
            return string.Empty;
        }

        public virtual Dictionary<string, string> GetLMSErrors(string SPName, string keyName, string valueName)
        {
            // The result has the form database..procedure with an empty schema part, so the
            // procedure resolves under the default schema of the IntegrationSystem entity's
            // database.
            string SPsQualifiedName = Application.GetEntityBaseDatabase("IntegrationSystem") + ".." + SPName;

            DataTable table = DataAction.GetDataTable(SPsQualifiedName);
            return Helpers.GetDictionaryFromDataTable(table, keyName, valueName);
        }

        public virtual void ProcessResponse(string type, ResponseBase responseBase, Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase logGE, Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE)
        {
            if (responseBase.success)
            {
                // Only subscribe and unsubscribe results write back. Each extraData key is used as
                // a field name on the interaction entity, for example the PersonID that
                // CrowdWisdomLMS.Order adds.
                if (type.Equals("Subscribe") || type.Equals("Unsubscribe"))
                {
                    foreach(KeyValuePair<string, string> extraData in responseBase.extraData)
                    {
                        interactionGE.SetValue(extraData.Key, extraData.Value);
                    }
                    interactionGE.Save(false);
                }
            }
        }
    }
}
