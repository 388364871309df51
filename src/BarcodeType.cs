/*
 * Holds a single barcode kind, Standart1D, with value 1.
 */
namespace Pridetra.Okc.External
{
    public enum BarcodeType
    {
        Standart1D = 1
    }
}
