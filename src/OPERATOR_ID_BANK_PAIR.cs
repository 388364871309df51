/*
 * A packed native pair of an int id and a name stored inline in 33 characters.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)] 
    internal struct OPERATOR_ID_BANK_PAIR
    {
        public int id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string name;
    };
}
