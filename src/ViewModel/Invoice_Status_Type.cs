using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
	/// <summary>
	/// This enum describes the invoice status codes available in an invoice list
	/// </summary>
	public enum InvoiceStatus
	{
		/// <summary>
		/// Explicit values may be stored, so keep them fixed when adding a status.
		/// </summary>
		Future = 0x00,
		Held = 0x01,
		Pending = 0x02,
		Posted = 0x03
	}

	/// <summary>
	/// Explicit values may be stored or passed to the accounts engine, so do not reorder or
	/// renumber them.
	/// </summary>
	public enum InvoiceType
	{
		ProductSalesInvoice = 0,
		ProductSOPInvoice = 1,
		ProductServiceInvoice = 2,
		ProductSalesCreditNote = 3,
		ProductServiceCreditNote = 4,
		ProductProformaInvoice = 5,
		ProductSalesQuotation = 6,
		ProductServiceProforma = 7,
		ProductServiceQuotation = 8,
		SOPQuote = 9,
		ProductSalesOrder = 10,
		ProductSOPProforma = 11
	}
}
