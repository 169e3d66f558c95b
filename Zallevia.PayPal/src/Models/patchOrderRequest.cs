/*
 * Builds a patch request that adds an invoice id to an order's purchase unit.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zallevia.PayPal.Models
{
    public class patchOrderRequest
    {
        public List<PatchRequest> requests { get; set; }

        /// <summary>
        /// Creates exactly one add operation aimed at invoice_id of the purchase unit whose
        /// reference_id is 'default'. For example, new patchOrderRequest("INV-1") yields one
        /// request whose value is "INV-1".
        /// </summary>
        public patchOrderRequest(string value)
        {
            requests = new List<PatchRequest> 
            { 
                new PatchRequest()
                { 
                    op = "add",
                    path = "/purchase_units/@reference_id=='default'/invoice_id",
                    value = value
                } 
            };
        }

    }
    public class PatchRequest
    {
        public string op { get; set; }
        public string path { get; set; }
        public string value { get; set; }
    }

}
