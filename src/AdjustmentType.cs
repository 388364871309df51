/*
 * Numbers the discount kinds 1 to 3 and the surcharge kinds 5 to 7; no member has 4.
 */
namespace Pridetra.Okc.External
{
    public enum AdjustmentType
    {
        DiscountLastProduct = 1,
        DiscountSubTotal,
        DiscountSubtotalNoPrint,
        SurchargeLastProduct = 5,
        SurchargeSubTotal,
        SurchargeSubtotalNoPrint,
    }
}
