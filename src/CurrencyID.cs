/*
 * TL is 0, the default, followed by eight numbered currency slots, C_ID1 to C_ID8.
 */
namespace Pridetra.Okc.External
{
    public enum CurrencyID
    {
        TL = 0,
        C_ID1 = 1,
        C_ID2 = 2,
        C_ID3 = 3,
        C_ID4 = 4,
        C_ID5 = 5,
        C_ID6 = 6,
        C_ID7 = 7,
        C_ID8 = 8
    }
}
