/*
 * Header print styles numbered from 1: Normal, Double and Bold.
 */
namespace Pridetra.Okc.External
{
    public enum HeaderStyle
    {
        Normal = 1,
        Double,
        Bold,
    }
}
