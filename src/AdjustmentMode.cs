/*
 * Picks whether an adjustment is by rate (1) or by amount (2).
 */
namespace Pridetra.Okc.External
{
    public enum AdjustmentMode
    {
        ByRate = 1,
        ByAmount
    };
}
