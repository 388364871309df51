/*
 * The same packed layout as ITEM with two ints, discount and surcharge, appended, so its first 40
 * bytes match ITEM.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ITEM_DETAILS
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] descr;
        public int qty;
        public int price;
        public int section;
        public int plu;
        public int discount;
		public int surcharge;
    }
}
