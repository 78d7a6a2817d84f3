using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// A posted invoice shown read-only, with its lines and totals.
    /// </summary>
    internal class postedInvoiceViewModel : InvoiceViewModel
    {
        public postedInvoiceViewModel(PostedInvoiceMst invoiceMst) : base(invoiceMst)
        {
            Edit();
        }

        /// <summary>
        /// A posted invoice is shown, not saved: what sorting or the line dialog changed is dropped
        /// with the view.
        /// </summary>
        public override bool Close()
        {
            return false;
        }
    }
}
