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
    }
}
