/*
 * A terminal number and its DeviceStatus, as the status callbacks hand them to the caller.
 */
namespace Pridetra.Okc.External
{
    public struct TerminalStatus
    {
        public string terminalNo;
        public DeviceStatus status;
    }
}
