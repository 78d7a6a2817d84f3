/*
 * Lock enums: whether a lock is held or failed, why it failed, and which entity area it covers.
 */
namespace SOLVOVIO.Model
{
	public enum LockState
	{
		Unlocked,
		Locked,
		Failed
	}

	public enum LockFail
	{
		LockConflict,
		Error
	}

	public enum LockEntity
	{
		Billing,
		Customer,
		Template,
		Invoice,
		InvoiceList,
		PriceUpdate,
		Report,
		Posting,
		Utility,
		TemplateImport,
		AuditTrail,
        PriceUpdatePercentage,
        Module
	}

}
