/*
 * Two-state activation flags, one enum per two-letter module code, plus a general ActivationStatus
 * enum.
 */
namespace SOLVOVIO.Model
{
	public enum ActivatedForAT
	{
		Activated,
		NotActivated,
	}
	public enum ActivatedForTM
	{
		Activated,
		NotActivated,
	}
	public enum ActivatedForCR
	{
		Activated,
		NotActivated,
	}
	public enum ActivatedForDI
	{
		Activated,
		NotActivated,
	}
	public enum ActivatedForIM
	{
		Activated,
		NotActivated,
	}
	public enum ActivatedForIT
	{
		Activated,
		NotActivated
	}
	public enum ActivatedForKP
	{
		Activated,
		NotActivated
	}
	public enum ActivatedForPO
	{
		Activated,
		NotActivated
	}
	/// <summary>
	/// Unlike the per-module enums, this one has a third state, Expired, with value 2.
	/// </summary>
	public enum ActivationStatus
	{
		Activated,
		NotActivated,
		Expired
	} 
}
