using ALTALIX.Hardware;
using System;

namespace ALTALIX.Helpers
{
    /// <summary>
    /// Barcode Scanned EventArgs.
    /// </summary>
    public class BarcodeScannedEventArgs : EventArgs
    {
        /// <summary>
        /// Scanned Barcode
        /// </summary>
        public string Barcode { get; }

        /// <summary>
        /// Barcode Symbology
        /// </summary>
        public BarcodeSymbology Symbology { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannedEventArgs"/> class.
        /// </summary>
        public BarcodeScannedEventArgs(string strBarcode, BarcodeSymbology bsSymbology)
        {
            // Both values are fixed at construction and have no setters.
            Barcode = strBarcode;
            Symbology = bsSymbology;
        }
    }
}
