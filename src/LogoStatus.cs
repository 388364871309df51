/*
 * Active is 1 and Passive is 2, so a zeroed value matches neither.
 */
namespace Pridetra.Okc.External
{
    public enum LogoStatus
    {
        Active = 1,
        Passive = 2
    }
}
