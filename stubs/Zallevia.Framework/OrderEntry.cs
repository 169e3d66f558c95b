// Stand-in for the host platform's order entities. Not the host's code: only the members that
// the parts call.
using System;
using System.Data;
using Zallevia.Framework.BusinessLogic.GenericEntity;

namespace Zallevia.Applications.OrderEntry
{
    public class OrdersEntity : ZalleviaGenericEntityBase
    {
        public string BillToAddrLine1 { get => Convert.ToString(GetValue("BillToAddrLine1")); set => SetValue("BillToAddrLine1", value); }
        public string BillToAddrLine2 { get => Convert.ToString(GetValue("BillToAddrLine2")); set => SetValue("BillToAddrLine2", value); }
        public string BillToCity { get => Convert.ToString(GetValue("BillToCity")); set => SetValue("BillToCity", value); }
        public string BillToState { get => Convert.ToString(GetValue("BillToState")); set => SetValue("BillToState", value); }
        public string BillToZipCode { get => Convert.ToString(GetValue("BillToZipCode")); set => SetValue("BillToZipCode", value); }
        public int BillToCountryCodeID { get => Value<int>("BillToCountryCodeID"); set => SetValue("BillToCountryCodeID", value); }
        public string ShipToAddrLine1 { get => Convert.ToString(GetValue("ShipToAddrLine1")); set => SetValue("ShipToAddrLine1", value); }
        public string ShipToAddrLine2 { get => Convert.ToString(GetValue("ShipToAddrLine2")); set => SetValue("ShipToAddrLine2", value); }
        public string ShipToCity { get => Convert.ToString(GetValue("ShipToCity")); set => SetValue("ShipToCity", value); }
        public string ShipToState { get => Convert.ToString(GetValue("ShipToState")); set => SetValue("ShipToState", value); }
        public string ShipToZipCode { get => Convert.ToString(GetValue("ShipToZipCode")); set => SetValue("ShipToZipCode", value); }
        public int ShipToCountryCodeID { get => Value<int>("ShipToCountryCodeID"); set => SetValue("ShipToCountryCodeID", value); }

        /// <summary>Recalculates each line's extended price, then the order's totals.</summary>
        public void CalculateOrderTotals(bool CalculateLines, bool CalculateTotals)
        {
            decimal subTotal = 0;
            foreach (ZalleviaGenericEntityBase line in SubTypes["OrderLines"])
            {
                if (CalculateLines)
                    line.SetValue("Extended", Convert.ToDecimal(line.GetValue("Quantity")) * Convert.ToDecimal(line.GetValue("Price")));
                subTotal += Convert.ToDecimal(line.GetValue("Extended"));
            }
            if (CalculateTotals)
            {
                SetValue("SubTotal", subTotal);
                SetValue("GrandTotal", subTotal);
            }
        }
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
