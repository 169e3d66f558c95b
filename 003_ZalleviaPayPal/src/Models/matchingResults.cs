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

}
