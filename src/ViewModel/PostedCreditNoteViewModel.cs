using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// A posted credit note shown read-only, with its lines and totals.
    /// </summary>
    internal class PostedCreditNoteViewModel : InvoiceViewModel
    {
        public PostedCreditNoteViewModel(PostedInvoiceMst creditNoteMst) : base(creditNoteMst)
        {
            Edit();
        }
    }
}
