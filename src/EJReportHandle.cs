/*
 * Holds a terminal number, a begin and an end line number and an int mode.
 */
namespace Pridetra.Okc.External
{
    public struct EJReportHandle
    {
        public string terminal_no;
        public int beginline_no;
        public int endline_no;
        public int mode;
        
    }


}
