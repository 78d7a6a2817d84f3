/*
 * Pairs a discount type code with its name; only this assembly can set either value.
 */
namespace SOLVOVIO.Model
{
    public class DiscountTypeName
    {
        public sbyte DiscountType
        {
            get;
            internal set;
        }

        public string Name
        {
            get;
            internal set;
        }
    }
}
