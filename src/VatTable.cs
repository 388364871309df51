/*
 * A VAT slot and its rate in percent.
 */
namespace Pridetra.Okc.External
{
    public struct VatTable
    {
        public double vatRate;
        public int vatId;
    }
}
