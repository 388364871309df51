/*
 * Active is 1 and Inactive is 2, so a zeroed value matches neither.
 */
namespace Pridetra.Okc.External
{
    public enum CashierStatus
    {
        Active = 1,
        Inactive = 2
    }
}
