/*
 * The managed form of SALE_RECEIPT_DETAILS: amounts as doubles, and the items and credit lines as
 * arrays of Item and CreditItemDetails.
 */
namespace Pridetra.Okc.External
{
    public struct SaleReceiptDetails
    {
        public int date;
        public int time;
        public int timestamp;
        public int receipt_no;
        public int z_no;
        public double total_vat;
        public double net_total;
        public double payment_cash;
        public double payment_ccard;
        public double payment_credit;
        public double payment_currency;
        public int item_count;
        public Item[] items;
        public int credit_item_count;
        public CreditItemDetails[] credit_items;
    }
}
