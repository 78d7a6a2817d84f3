/*
 * Price update modes: percent or fixed-value increase and decrease, or replace.
 */
namespace SOLVOVIO.ViewModel
{
	public enum PriceUpdateType
	{
		PercentIncrease,
		PercentDecrease,
		FixedValueIncrease,
		FixedValueDecrease,
		FixedValueReplace
	}
}
