/*
 * Info line styles: Normal is 1 and Bold is 2, with no zero member.
 */
namespace Pridetra.Okc.External
{
    public enum InfoLineStyle
    {
        Normal = 1,
        Bold,
    }
}
