/*
 * A header line's text, its line number and its HeaderStyle.
 */
namespace Pridetra.Okc.External
{
    public struct HeaderInfo
    {
        public string descr;
        public int lineNo;
        public HeaderStyle style;
    }
}
