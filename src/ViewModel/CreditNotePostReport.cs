/*
 * Holds the outcome fields for one credit note post: a posted flag, status and error text, invoice
 * date, account reference, and temporary and post numbers.
 */
using System;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    [Serializable]
    class CreditNotePostReport
    {
        RepeatBillingDB _CRcontext;
        public bool Posted { get; set; }
        public string StatusText { get; set; }
        public string ErrorText { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string AccountRef { get; set; }
        
        public int TempNumber { get; set; }
        public int PostNumber { get; set; }
    }
}
