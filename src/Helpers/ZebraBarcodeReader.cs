/*
 * Declares a scanner contract with open and close calls, a barcode-scanned event, and that event's
 * handler delegate.
 */
namespace ALTALIX.Helpers
{
    public interface IZebraScanner
    {
        bool OpenScanner();
        void CloseScanner();
        event BarcodeScannedEventHandler BarcodeScanned;
    }

    public delegate void BarcodeScannedEventHandler(object sender, BarcodeScannedEventArgs e);
}
