/*
 * A day summary of eight ints: Z index, EJ number, date, time, Z total and its VAT, and the
 * cumulative total and its VAT.
 */
namespace Pridetra.Okc.External
{
    public struct OldDailyResult
    {
        public int z_index;
        public int ej_no;
        public int date;
        public int time;
        public int z_total;
        public int z_total_vat;
        public int cumulative_total;
        public int cumulative_vat;
    }
}
