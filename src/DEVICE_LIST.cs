/*
 * A packed native device list: count and index ints followed by 1024 inline TERMINAL_ID entries.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [ StructLayout ( LayoutKind.Sequential, Pack = 1 ) ] 
    internal struct DEVICE_LIST
    {
        public int count;
        public int index;

        [ MarshalAs ( UnmanagedType.ByValArray, SizeConst = 1024 ) ]
        public TERMINAL_ID [] ids;        
    }
}
