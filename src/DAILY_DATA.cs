/*
 * A fixed native layout of a day's totals. It is packed, with counters and totals as 32-bit ints,
 * then fixed-size arrays for sections (12), currencies (6) and VAT (8); each group is preceded by
 * an unsigned entry count.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    /// <summary>
    /// Pack = 1 puts every field directly after the previous one, so the order and sizes here must
    /// match the native struct exactly.
    /// </summary>
    [ StructLayout ( LayoutKind.Sequential, Pack = 1 ) ] 
    internal struct DAILY_DATA
    {
        public int date;
        public int time;
        public int receipt_no;
        public int z_no;
        public int ej_no;
        public int surcharge_quantity;
        public int discount_quantity;
        public int itemcancel_quantity;
        public int fiscal_receipt_num;
        public int nonfiscal_receipt_num;
        public int sale_receipt_num;
        public int void_receipt_num;
        public int invoice_receipt_num;
        public int food_receipt_num;
        public int parking_receipt_num;
        /// <summary>
        /// The amounts here are int, while DailyData declares the same fields as double.
        /// </summary>
        public int surcharge_total;
        public int discount_total;
        public int cash_total;
        public int credit_total;
        public int creditcard_total;
        public int void_receipt_total;
        public int itemcancel_total;
        public int invoice_receipt_total;
        public int food_receipt_total;
        public int z_total;
        public int z_totalvat;
        public int cumulative_total;
        public int cumulative_vat;

        public uint section_entry_count;

        /// <summary>
        /// ByValArray inlines each array at its full SizeConst length; when this struct is
        /// marshaled to native memory, each array must hold exactly that many elements.
        /// </summary>
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 12 ) ]
        public int[] section_amount;

        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 12 ) ]
        public SECTION_NAME[] section_name;

        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 12 ) ]
        public int[] section_quantity;

        public uint currency_entry_count;
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 6 ) ]
        public int[] currency_total;
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 6 ) ]
        public CURRENCY_NAME [] currency_name;
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 6 ) ]
        public int [] currency_totalinlocal;

        public uint vat_entry_count;
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 8 ) ]
        public int [] vat_total;
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 8 ) ]
        public int [] vat_rate;
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 8 ) ]
        public int [] vat_totalvat;
    }
}
