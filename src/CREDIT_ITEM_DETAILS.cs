/*
 * A packed native credit line: a 24-byte inline description, then type, operator id and amount as
 * ints, 36 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [ StructLayout ( LayoutKind.Sequential, Pack = 1 ) ]
    internal struct CREDIT_ITEM_DETAILS
    {
        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 24 )]

        public byte [] descr;
        public int type;
        public int operator_id;
		public int amount;		

    }
}
