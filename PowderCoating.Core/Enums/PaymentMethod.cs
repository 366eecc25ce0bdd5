/*
 * Ways a payment can be made, including store credit and digital wallets.
 */
namespace PowderCoating.Core.Enums
{
    public enum PaymentMethod
    {
        Cash = 0,
        Check = 1,
        CreditDebitCard = 2,
        BankTransferACH = 3,
        DigitalPayment = 4,  // PayPal, Square, Venmo, etc.
        StoreCredit = 5,
    }
}
