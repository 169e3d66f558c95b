/*
 * Declares what an LMS connector offers beyond IIntegrationSystem: sending a product or an order
 * line under a given type, crediting an interaction, and handling a returned response against a
 * log entity and an interaction entity.
 */
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Integrations.Interface;
using Zallevia.LMS.Classes;

namespace Zallevia.LMS.Interface
{
   /// <summary>
   /// Contract for LMS connectors loaded by name in ProcessInteractionRecordPC.GetLMSIntegration.
   /// </summary>
   public interface ILearningManagementSystem : IIntegrationSystem
    {
      ResponseBase Product(int productId, string type);

      ResponseBase Order(int orderId, int orderLineId, string type);

      ResponseBase Credit(int interactionID);

      void ProcessResponse(string type, ResponseBase responseBase, ZalleviaGenericEntityBase logGE, ZalleviaGenericEntityBase interactionGE);
    }
}
