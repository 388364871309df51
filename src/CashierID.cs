/*
 * Four cashier slots numbered 1 to 4 with no zero member, so default(CashierID) names no slot.
 */
namespace Pridetra.Okc.External
{
    public enum CashierID
    {
        ID1 = 1,
        ID2 = 2,
        ID3 = 3,
        ID4 = 4
    }
}
