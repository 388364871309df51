/*
 * Eight section slots numbered 1 to 8, one for each entry of the native sections table; Item and
 * the section calls send the int value.
 */
namespace Pridetra.Okc.External
{
    public enum SectionID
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
