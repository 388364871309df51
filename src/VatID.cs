/*
 * Eight VAT slots numbered 1 to 8, one for each entry of the native VAT table.
 */
namespace Pridetra.Okc.External
{
    public enum VatID
    {
        ID1 = 1,
        ID2 = 2,
        ID3 = 3,
        ID4 = 4,
        ID5 = 5,
        ID6 = 6,
        ID7 = 7,
        ID8 = 8
    }
}
