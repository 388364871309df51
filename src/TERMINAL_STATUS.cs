/*
 * A packed native terminal status, passed by value to the status callbacks: a 13-byte inline
 * terminal number and a raw status int, 17 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TERMINAL_STATUS
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[] terminal_no;
        public int status;
    }
}
