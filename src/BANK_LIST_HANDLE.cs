/*
 * A packed native bank list: a count and an index, followed by 256 inline bank id/name pairs.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [ StructLayout ( LayoutKind.Sequential, Pack = 1 ) ] 
    internal struct BANK_LIST_HANDLE
    {
        public int count;
        public int index;        

        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 256 ) ]
        public OPERATOR_ID_BANK_PAIR [] banks;        
    };
}
