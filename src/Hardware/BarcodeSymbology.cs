/*
 * Lists the supported barcode symbologies; Unknown comes first, so it is the enum's default value.
 */
namespace ALTALIX.Hardware
{
    public enum BarcodeSymbology
    {
        Unknown,
        Code39,
        Code128, 
        DataMatrix,
        EAN13, 
        EAN8, 
        I2Of5, 
        PDF417, 
        QR, 
        UPC_A
    }
}
