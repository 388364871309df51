/*
 * A packed wrapper that marshals a section name as an inline 24-character string.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SECTION_NAME
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string name;
    }
}
