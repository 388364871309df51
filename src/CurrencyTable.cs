/*
 * Pairs a currency slot and its description with a double rate.
 */
namespace Pridetra.Okc.External
{
    public struct CurrencyTable
    {
        public string descr;
        public CurrencyID currencyId;
        public double rate;
    }
}
