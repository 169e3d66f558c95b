/*
 * Identifies one record by its 64-bit record ids together with its entity and subtype names.
 */
using System;

namespace Zallevia.PayPal.Models
{
    public class SPMResponse
    {
        public Int64 SpmRecordId { get; set; }
        public string EntityName { get; set; }
        public string SubTypeEntityName { get; set; }
        public Int64 RecordId { get; set; }
    }

}
