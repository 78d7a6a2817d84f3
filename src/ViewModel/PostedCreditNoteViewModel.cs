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

        /// <summary>
        /// A posted credit note is shown, not saved: what sorting or the line dialog changed is dropped
        /// with the view.
        /// </summary>
        public override bool Close()
        {
            return false;
        }
    }
}
