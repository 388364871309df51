/*
 * A packed native receipt status: a 32-byte inline text followed by an int code, 36 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RECEIPIT_STATUS
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] descr;
        public int status_code;
    }
}
