/*
 * The managed form of SECTION_TABLE, with price and limit as doubles where the native entry keeps
 * hundredths.
 */
namespace Pridetra.Okc.External
{
    public struct Section
    {
        public string descr;
        public int sectionId;
        public double price;
        public int vatId;
        public double limit;
    }
}
