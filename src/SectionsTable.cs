/*
 * A count of defined sections and the slots that getSectionsTable fills.
 */
namespace Pridetra.Okc.External
{
    public struct SectionsTable
    {
        public int section_count;
        public Section[] section;
    }
}
