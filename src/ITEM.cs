/*
 * A packed native sale line: a 24-byte inline description followed by four ints for quantity,
 * price, section and PLU.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ITEM
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] descr;
        public int qty;
        public int price;
        public int section;
        public int plu;
    }
}
