/*
 * A packed wrapper that marshals a currency name as an inline 24-character string.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External 
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CURRENCY_NAME
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string name;
    }
}
