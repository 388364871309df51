/*
 * The managed form of PAYMENT_DETAILS: completion as a bool and money fields as doubles, where the
 * native block keeps ints in hundredths.
 */
namespace Pridetra.Okc.External
{
    public struct PaymentDetails
    {
        public bool is_payment_completed;
        public double change;
        public int date;
        public int time;
        public int timestamp;
        public int receipt_no;
        public int z_no;
        public int receipt_id;
        public double total_vat;
        public double net_total;
        public double payment_cash;
        public double payment_ccard;
        public double payment_credit;
        public double payment_currency;
        public int item_count;
    }
}
