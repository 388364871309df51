/*
 * The managed form of RECEIPIT_STATUS: the status text and its code.
 */
namespace Pridetra.Okc.External
{
    public struct ReceiptStatus
    {
        public string descr;
        public int statusCode;
    }
}
