/*
 * A packed native sale receipt from the journal: twelve ints for its numbers, totals in hundredths
 * and item count, 60 inline ITEM_DETAILS, a credit line count and 60 inline CREDIT_ITEM_DETAILS.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SALE_RECEIPT_DETAILS
    {
        public int date;
        public int time;
        public int timestamp;
        public int receipt_no;
        public int z_no;
        public int total_vat;
        public int net_total;
        public int payment_cash;
        public int payment_ccard;
        public int payment_credit;
        public int payment_currency;
        public int item_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public ITEM_DETAILS[] items;

        public int credit_item_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public CREDIT_ITEM_DETAILS[] credit_items;
    }
}
