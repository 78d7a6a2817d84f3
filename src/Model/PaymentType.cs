using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A way of paying: its code (column PaymentType), description and how a payment is posted.
    /// </summary>
    public class PaymentType
    {
        public string PaymentType1 { get; set; }
        public string Description { get; set; }
        public bool PostPayment { get; set; }
        public string NominalCode { get; set; }
        public string Invoice_Description { get; set; }
    }
}
