/*
 * A count of defined VAT rates and the slots that getVATsTable fills.
 */
namespace Pridetra.Okc.External
{
    public struct VatsTable
    {
        public int vat_count;
        public VatTable[] vat;
    }
}
