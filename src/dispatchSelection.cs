/*
 * How an e-bill or e-archive receipt reaches the customer: on paper (1) or electronically (2).
 */
namespace Pridetra.Okc.External
{
    public enum dispatchSelection
    {
        Paper = 1,
        Electronic = 2
    }
}
