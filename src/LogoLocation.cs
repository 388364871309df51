/*
 * Top is 1 and Bottom is 2, with no zero member.
 */
namespace Pridetra.Okc.External
{
    public enum LogoLocation
    {
        Top = 1,
        Bottom,
    }
}
