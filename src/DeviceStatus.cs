/*
 * Connection states, with All = 0 placed ahead of the concrete states 1 to 5.
 */
namespace Pridetra.Okc.External
{
    public enum DeviceStatus
    {
        All = 0,
        Disconnected = 1,
        Connected = 2,
        Unknown = 3,
        Paired = 4,
        NotRegistered = 5,
    }
}
