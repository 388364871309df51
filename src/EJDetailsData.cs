/*
 * Four groups of Z number, receipt number, date and time, each an int: the first and last Z report
 * and the first and last sale.
 */
namespace Pridetra.Okc.External
{
    public struct EJDetailsData
    {
        public int first_z_z_no;
        public int first_z_receipt_no;
        public int first_z_date;
        public int first_z_time;
        public int last_z_z_no;
        public int last_z_receipt_no;
        public int last_z_date;
        public int last_z_time;
        public int first_sale_z_no;
        public int first_sale_receipt_no;
        public int first_sale_date;
        public int first_sale_time;
        public int last_sale_z_no;
        public int last_sale_receipt_no;
        public int last_sale_date;
        public int last_sale_time;
    }
}
