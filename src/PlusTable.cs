/*
 * A count of PLU entries and the page of Plu slots that getPlusTable fills.
 */
namespace Pridetra.Okc.External
{
    public struct PlusTable
    {
        public int plu_count;
        public Plu[] plu;
    }
}
