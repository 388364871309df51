/*
 * Where an info line goes, numbered 1 to 4 from CurrentLine to Bottom.
 */
namespace Pridetra.Okc.External
{
    public enum InfoLineLocation
    {
        CurrentLine = 1,
        Top,
        BeforeTotalvatLine,
        Bottom,
    }
}
