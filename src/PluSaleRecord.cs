/*
 * The managed form of PLU_SALE_RECORD: the PLU number with its sold quantity and amount as doubles.
 */
namespace Pridetra.Okc.External
{
    public struct PluSaleRecord
    {
        public int plu_no;
        public double qty;
        public double amount;
    }
}
