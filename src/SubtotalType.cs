/*
 * Holds a single subtotal kind, OnlyRead, with value 1: the rest to pay is read back, nothing is
 * printed.
 */
namespace Pridetra.Okc.External
{
    public enum SubtotalType
    {
        OnlyRead = 1
    }
}
