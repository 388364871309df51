/*
 * PrintText is 0, the default, and ClearScreenBeforePrint is 1.
 */
namespace Pridetra.Okc.External
{
    public enum LcdInfoMode
    {
        PrintText = 0,
        ClearScreenBeforePrint = 1
    }
}
