/*
 * The managed form of a credit line, with amount as a double where CREDIT_ITEM_DETAILS keeps an
 * int.
 */
namespace Pridetra.Okc.External
{
    public struct CreditItemDetails
    {
        public string descr;
        public int type;
        public int operator_id;
        public double amount;
    }
}
