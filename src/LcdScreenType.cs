/*
 * MainLcd is 1 and CustomerLcd is 2, with no zero member.
 */
namespace Pridetra.Okc.External
{
    public enum LcdScreenType
    {
        MainLcd = 1,
        CustomerLcd,
    }
}
