/*
 * How a payment is made: cash, a bank card or a food card, numbered from 1.
 */
namespace Pridetra.Okc.External
{
    public enum PaymentType
    {
        CASH = 1,
        CREDIT_CARD = 2,
        FOOD_CARD = 3
    }
}
