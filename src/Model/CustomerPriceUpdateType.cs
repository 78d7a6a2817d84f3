/*
 * Holds a record linking an account reference to a price update code.
 */
namespace SOLVOVIO.Model
{
    public class CustomerPriceUpdateType
    {
        public string Account_REF { get; set; }
        public string PriceUpdateCode { get; set; }
        public long Id { get; set; }
    }
}
