/*
 * NoDiscount is 0, so a default value means no discount; ByRate is 1 and ByAmount is 2.
 */
namespace Pridetra.Okc.External
{
    public enum DiscountType
    {
        NoDiscount = 0,
        ByRate = 1,
        ByAmount
    };
}
