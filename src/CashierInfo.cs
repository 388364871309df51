/*
 * A plain holder for a cashier's name, id, password and CashierStatus.
 */
namespace Pridetra.Okc.External
{
    public struct CashierInfo
    {
        public string descr;
        public int id;
        public string password;
        public CashierStatus status;
    }
}
