using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zallevia.PayPal.Models
{
    public class matchingResults
    {
        public int orderId { get; set; }
        public int personId { get; set; }
        public int companyid { get; set; }
        public int currencyTypeId { get; set; }
        public List<paymentTypeInformation> paymentTypes { get; set; }
    }

    /// <summary>
    /// A payment type of the merchant account; type is its credit card type's name.
    /// </summary>
    public class paymentTypeInformation
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int currencyTypeID { get; set; }
    }

}
