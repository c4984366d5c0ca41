/*
 * Puts one of two scanner back ends behind a single BarcodeScanned event. Open picks the back end
 * from AppSettings.IsZebraScanner. The Zebra path is resolved through DependencyService, and its
 * events are forwarded with this wrapper as the sender. The Honeywell path is created directly,
 * and its symbology codes are mapped to BarcodeSymbology before the event is raised. Close tears
 * down whichever back end exists and clears the open flag, so Open can run again.
 */
using Honeywell.AIDC.CrossPlatform;
using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ALTALIX.Hardware
{
    class BarcodeScanner
    {
        /// <summary>
        /// Raised for scans from either back end. Because it is invoked with ?., a scan arriving
        /// with no subscriber is dropped.
        /// </summary>
        public BarcodeScannedEventHandler BarcodeScanned;

        IZebraScanner m_szZebraScanner = null;

        HoneywellScanner m_hsHoneywellScanner = null;

        /// <summary>
        /// Open checks this flag to skip setup, and Close clears it.
        /// </summary>
        bool m_blnIsOpen = false;

        public async Task Open()
        {
            if (m_blnIsOpen == false)
            {
                if (AppSettings.IsZebraScanner == true)
                {
                    m_szZebraScanner = DependencyService.Get<IZebraScanner>();
                    // DependencyService.Get returns null when no implementation is registered. In
                    // that case nothing is opened, and the flag stays false.
                    if (m_szZebraScanner != null)
                    {
                        m_szZebraScanner.OpenScanner();
                        m_szZebraScanner.BarcodeScanned += m_szZebraScanner_BarcodeScanned;
                        m_blnIsOpen = true;
                    }
                }
                else
                {
                    m_hsHoneywellScanner = new HoneywellScanner();
                    await m_hsHoneywellScanner.OpenBarcodeReader("default");
                    m_hsHoneywellScanner.OnBarcodeScanned += m_hsHoneywellScanner_OnBarcodeScanned;
                }
            }
        }

        public async Task Close()
        {
            // Each back end is checked on its own, so Close does nothing harmful when neither was
            // opened.
            if (m_szZebraScanner != null)
            {
                m_szZebraScanner.CloseScanner();
                m_szZebraScanner.BarcodeScanned -= m_szZebraScanner_BarcodeScanned;
                m_szZebraScanner = null;
            }

            if (m_hsHoneywellScanner != null)
            {
                await m_hsHoneywellScanner.CloseBarcodeReader();
                m_hsHoneywellScanner.Dispose();
                m_hsHoneywellScanner = null;
            }

            m_blnIsOpen = false;
        }

        /// <summary>
        /// Any symbology not listed keeps the value Unknown. Some types are merged: GS1-128 reports
        /// as Code128, MicroPDF417 as PDF417, and UPC-E as UPC_A.
        /// </summary>
        async void m_hsHoneywellScanner_OnBarcodeScanned(BarcodeDataArgs e)
        {
            BarcodeSymbology bsSymbology = BarcodeSymbology.Unknown;

            if (e.SymbologyType == BarcodeSymbologies.Code39)
            {
                bsSymbology = BarcodeSymbology.Code39;
            }
            else if (e.SymbologyType == BarcodeSymbologies.Code128 || e.SymbologyType == BarcodeSymbologies.Gs1128)
            {
                bsSymbology = BarcodeSymbology.Code128;
            }
            else if (e.SymbologyType == BarcodeSymbologies.DataMatrix)
            {
                bsSymbology = BarcodeSymbology.DataMatrix;
            }
            else if (e.SymbologyType == BarcodeSymbologies.Ean13)
            {
                bsSymbology = BarcodeSymbology.EAN13;
            }
            else if (e.SymbologyType == BarcodeSymbologies.Ean8)
            {
                bsSymbology = BarcodeSymbology.EAN8;
            }
            else if (e.SymbologyType == BarcodeSymbologies.Interleaved2Of5)
            {
                bsSymbology = BarcodeSymbology.I2Of5;
            }
            else if (e.SymbologyType == BarcodeSymbologies.PDF417 || e.SymbologyType == BarcodeSymbologies.MicroPdf417)
            {
                bsSymbology = BarcodeSymbology.PDF417;
            }
            else if (e.SymbologyType == BarcodeSymbologies.Qr)
            {
                bsSymbology = BarcodeSymbology.QR;
            }
            else if (e.SymbologyType == BarcodeSymbologies.Upca || e.SymbologyType == BarcodeSymbologies.Upce)
            {
                bsSymbology = BarcodeSymbology.UPC_A;
            }

            try
            {
                // The reader is disabled while subscribers handle the scan, so no new scan arrives
                // mid-handling. The empty catch swallows any handler exception, and finally
                // re-enables the reader either way.
                await m_hsHoneywellScanner.DisableBarcodeReader();

                BarcodeScanned?.Invoke(this, new BarcodeScannedEventArgs(e.Data, bsSymbology));
            }
            catch
            {

            }
            finally
            {
                await m_hsHoneywellScanner.EnableBarcodeReader();
            }
        }

        private void m_szZebraScanner_BarcodeScanned(object sender, BarcodeScannedEventArgs e)
        {
            // Only the sender changes, so callers see this wrapper rather than the Zebra
            // implementation.
            BarcodeScanned?.Invoke(this, e);
        }
    }
}
