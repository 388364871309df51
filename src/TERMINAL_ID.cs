/*
 * A packed wrapper that marshals a terminal number as an inline 13-character string.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TERMINAL_ID
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string terminal_id;
    }
}
