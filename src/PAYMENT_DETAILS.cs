/*
 * A packed layout of fifteen ints for a payment result, 60 bytes in all; is_payment_completed is
 * an int, so it marshals as 4 bytes rather than as a bool.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [ StructLayout ( LayoutKind.Sequential, Pack = 1 ) ] 
    public struct PAYMENT_DETAILS
    {
        public int is_payment_completed;
        public int change;
        public int date;
        public int time;
        public int timestamp;
        public int receipt_no;
        public int z_no;
        public int receipt_id;
        public int total_vat;
        public int net_total;
        public int payment_cash;
        public int payment_ccard;
        public int payment_credit;
        public int payment_currency;
        public int item_count;
    }
}
