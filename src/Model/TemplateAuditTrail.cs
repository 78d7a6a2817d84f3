using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// One recorded change to a template: who made it, when, and what.
    /// </summary>
    public class TemplateAuditTrail
    {
        public int Id { get; set; }
        public int TEMPLATE_NUMBER { get; set; }
        public DateTime DATE_CHANGE_MADE { get; set; }
        public string CUSTOMER_ACCOUNT { get; set; }
        public string DETAILS { get; set; }
        public string USER { get; set; }
        public byte[] Timestamp { get; set; }
    }
}
