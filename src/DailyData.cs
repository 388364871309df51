/*
 * A managed day summary that mirrors DAILY_DATA field for field, but with quantities and amounts
 * as double and without the entry counts or fixed array sizes.
 */
namespace Pridetra.Okc.External
{
    public struct DailyData
    {
        public int date;
        public int time;
        public int receipt_no;
        public int z_no;
        public int ej_no;
        public double surcharge_quantity;
        public double discount_quantity;
        public double itemcancel_quantity;
        public int fiscal_receipt_num;
        public int nonfiscal_receipt_num;
        public int sale_receipt_num;
        public int void_receipt_num;
        public int invoice_receipt_num;
        public int food_receipt_num;
        public int parking_receipt_num;
        public double surcharge_total;
        public double discount_total;
        public double cash_total;
        public double credit_total;
        public double creditcard_total;
        public double void_receipt_total;
        public double itemcancel_total;
        public double invoice_receipt_total;
        public double food_receipt_total;
        public double z_total;
        public double z_totalvat;
        public double cumulative_total;
        public double cumulative_vat;
        /// <summary>
        /// These arrays start null in a default DailyData, and their lengths come from whatever
        /// fills them, not from DAILY_DATA's 12, 6 and 8.
        /// </summary>
        public double [] section_amount;
        public string [] section_name;
        public double [] section_quantity;
        public double [] currency_total;
        public string [] currency_name;
        public double [] currency_totalinlocal;
        public double [] vat_total;
        public double [] vat_rate;
        public double [] vat_totalvat;
    }
}
