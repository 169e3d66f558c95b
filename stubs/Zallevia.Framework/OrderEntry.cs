// Stand-in for the host platform's order entities. Not the host's code: only the members that
// the parts call.
using System;
using System.Data;
using Zallevia.Framework.BusinessLogic.GenericEntity;

namespace Zallevia.Applications.OrderEntry
{
    public class OrdersEntity : ZalleviaGenericEntityBase
    {
    }

    /// <summary>
    /// An order line; ExtendedOrderDetailEntity is the class registration or, failing that, the
    /// meeting registration made by the line, saved with the line.
    /// </summary>
    public class OrderLinesEntity : ZalleviaGenericEntityBase
    {
        private ZalleviaGenericEntityBase m_oExtended;

        public ZalleviaGenericEntityBase ExtendedOrderDetailEntity
        {
            get
            {
                if (m_oExtended == null)
                {
                    foreach (string entity in new[] { "Class Registrations", "Meeting Registrations" })
                    {
                        object id = DataAction.ExecuteScalarParametrized("SELECT ID FROM " + ZalleviaApplication.GetEntityBaseDatabase(entity) + "." +
                            ZalleviaApplication.GetEntityBaseView(entity) + " WHERE OrderDetailID = @ID ORDER BY ID LIMIT 1", CommandType.Text, DataAction.GetDataParameter("@ID", RecordID));
                        if (id != null)
                            return m_oExtended = ZalleviaApplication.GetEntityObject(entity, Convert.ToInt64(id));
                    }
                }
                return m_oExtended;
            }
        }

        public override bool Save(bool ShowGUIMessages, ref string ErrorMessage)
        {
            return base.Save(ShowGUIMessages, ref ErrorMessage) && (m_oExtended == null || m_oExtended.Save(ShowGUIMessages, ref ErrorMessage));
        }
    }
}
