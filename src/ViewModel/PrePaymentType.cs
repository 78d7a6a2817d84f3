/*
 * Prepayment kinds with explicit values 2 and 3; there is no member with value 0.
 */
namespace SOLVOVIO.ViewModel
{
    public enum PrePaymentType
    {
        PaymentOnAccount = 2,
        PaymentOnInvoice = 3
    }
}
