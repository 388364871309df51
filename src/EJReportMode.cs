/*
 * Report scopes numbered from 1: All, ZReport and SaleReceipt.
 */
namespace Pridetra.Okc.External
{
    public enum EJReportMode
    {
        All = 1,
        ZReport,
        SaleReceipt
    }
}
