/*
 * A packed native block that the driver's foo export fills and Foo prints: a class number followed
 * by four inline 24-character names.
 */
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct STUDENTS
    {
        public int classno;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public CURRENCY_NAME[] names;
    }
}
