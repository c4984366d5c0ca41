using System;
using System.Collections.Generic;
using Honeywell.AIDC.CrossPlatform;
using System.Threading.Tasks;

namespace ALTALIX.Helpers
{
    /// <summary>
    /// Wraps Honeywell barcode readers, caching one reader per profile name and passing scans on to
    /// the UI thread.
    /// </summary>
    public class HoneywellScanner : IDisposable
    {
        private const string DEFAULT_READER_KEY = "default";

        private Dictionary<string, BarcodeReader> mBarcodeReaders = null;
        private BarcodeReader mSelectedReader = null;

        private bool mSoftContinuousScanStarted = false;
        private bool mSoftOneShotScanStarted = false;

        public delegate void OnBarcodeScannedDelegate(BarcodeDataArgs e);
        public event OnBarcodeScannedDelegate OnBarcodeScanned;

        public delegate void OnReaderOpenedDelegate();
        public event OnReaderOpenedDelegate OnReaderOpened;

        public delegate void OnReaderClosedDelegate();
        public event OnReaderClosedDelegate OnReaderClosed;

        /// <summary>
        /// Captured when the object is built, so it must be constructed on the UI thread for scan
        /// events to reach it; elsewhere this may be null.
        /// </summary>
        private System.Threading.SynchronizationContext mUIContext = System.Threading.SynchronizationContext.Current;

        public HoneywellScanner()
        {
            mBarcodeReaders = new Dictionary<string, BarcodeReader>();
        }

        /// <summary>
        /// Only the last opened reader is tracked; opening another name replaces the one that
        /// Close, Enable and Dispose act on.
        /// </summary>
        public async Task OpenBarcodeReader(string strReaderName = DEFAULT_READER_KEY)
        {                        
            // Get or create the barcode reader object.
            mSelectedReader = GetBarcodeReader(strReaderName);

            // Open the barcode reader object.
            if (!mSelectedReader.IsReaderOpened)
            {
                // Only opened when not already open, so calling this twice is harmless.
                BarcodeReader.Result openResult = await mSelectedReader.OpenAsync();
                if (openResult.Code == BarcodeReader.Result.Codes.SUCCESS ||
                    openResult.Code == BarcodeReader.Result.Codes.READER_ALREADY_OPENED)
                {
                    // Read symbologies from settings and enable ones we want to work with
                    await SetScannerAndSymbologySettings();

                    // Fires only once the symbology settings are applied; a rejected setting
                    // throws to the caller instead.
                    if (OnReaderOpened != null) { OnReaderOpened(); }
                }
                else
                {
                    // Any other result code throws with the reader's code and message.
                    throw new Exception("OpenAsync failed. Code:" + openResult.Code + " Message:" + openResult.Message);                    
                }
            }            
        }

        public async Task CloseBarcodeReader()
        {
            // A no-op if nothing was opened or the reader is already closed.
            if (mSelectedReader != null && mSelectedReader.IsReaderOpened)
            {
                // Make sure there are no Soft Scan Triggers started
                if (mSoftOneShotScanStarted || mSoftContinuousScanStarted)
                {
                    // Stop any running software trigger before closing so the reader does not
                    // close mid-scan.
                    await mSelectedReader.SoftwareTriggerAsync(false);
                    mSoftOneShotScanStarted = false;
                    mSoftContinuousScanStarted = false;
                }

                BarcodeReader.Result closeResult = await mSelectedReader.CloseAsync();
                if (closeResult.Code == BarcodeReader.Result.Codes.SUCCESS)
                {
                    if (OnReaderClosed != null) { OnReaderClosed(); }
                }
                else
                {
                    throw new Exception("CloseAsync failed. Code:" + closeResult.Code + " Message:" + closeResult.Message);                    
                }
            }            
        }

        public async Task EnableBarcodeReader()
        {
            if (mSelectedReader != null && mSelectedReader.IsReaderOpened)
            {
                // Enabling and disabling only apply to an open reader; otherwise the call does
                // nothing.
                BarcodeReader.Result enableResult = await mSelectedReader.EnableAsync(true);
                if (enableResult.Code != BarcodeReader.Result.Codes.SUCCESS)
                {
                    throw new Exception("EnableAsync failed. Code:" + enableResult.Code + " Message:" + enableResult.Message);                    
                }
            }            
        }

        public async Task DisableBarcodeReader()
        {
            if (mSelectedReader != null && mSelectedReader.IsReaderOpened)
            {
                BarcodeReader.Result disableResult = await mSelectedReader.EnableAsync(false);
                if (disableResult.Code != BarcodeReader.Result.Codes.SUCCESS)
                {
                    // The message says DisableAsync although EnableAsync(false) is the call made.
                    throw new Exception("DisableAsync failed. Code:" + disableResult.Code + " Message:" + disableResult.Message);                    
                }
            }            
        }

        /// <summary>
        /// Create a barcode reader object or retrieve the cached object.  The reader name here refers
        ///  to a profile in the scanner device. If null or an empty string is supplied as a scanner name
        ///  or DEFAULT_READER_KEY is used, the default profile is used. Also, the default profile is used if the supplied name 
        ///  does not match anything in the scanner device.
        /// </summary>
        /// <param name="readerName">Profile name in the scanner device to associate with this BarcodeReader object</param>
        private BarcodeReader GetBarcodeReader(string readerName)
        {
            BarcodeReader barcodeReader = null;

            // Use Default for the key name in our dictionary
            if (readerName == DEFAULT_READER_KEY)
            {
                // The default key is stored as null for the Honeywell constructor, which then
                // picks the device default profile.
                readerName = null;
            }

            // Check if we have already created one of this reader name
            if (readerName == null)
            {
                if (mBarcodeReaders.ContainsKey(DEFAULT_READER_KEY))
                {
                    barcodeReader = mBarcodeReaders[DEFAULT_READER_KEY];
                }
            }
            else
            {
                if (mBarcodeReaders.ContainsKey(readerName))
                {
                    barcodeReader = mBarcodeReaders[readerName];
                }
            }

            // Create a new barcode reader object if we didn't find one
            if (barcodeReader == null)
            {
                // If we want more than one reader, we must specify which to create.  Use the reader name as the created object key name.
                barcodeReader = new BarcodeReader(readerName, null);
                // Register for scanned events
                barcodeReader.BarcodeDataReady += MBarcodeReader_BarcodeDataReady;

                // Cache that we've already created this reader
                if (readerName == null)
                {
                    // Null cannot be a dictionary key, so the default reader is cached under
                    // DEFAULT_READER_KEY.
                    mBarcodeReaders.Add(DEFAULT_READER_KEY, barcodeReader);
                }
                else
                {
                    mBarcodeReaders.Add(readerName, barcodeReader);
                }
            }

            return barcodeReader;
        }

        private void MBarcodeReader_BarcodeDataReady(object sender, BarcodeDataArgs e)
        {
            // Reader events arrive off the UI thread; posting keeps handlers free to update
            // controls.
            mUIContext.Post(_ =>
            {
                if (OnBarcodeScanned != null)
                {
                    OnBarcodeScanned(e);
                }
            }, null);
        }

        /// <summary>
        /// Example of setting symbologies in adapter.
        /// </summary>
        private async Task SetScannerAndSymbologySettings()
        {
            try
            {
                // Set our scanner to be triggered by SetSoftwareTriggerAsync
                if (mSelectedReader.IsReaderOpened)
                {
                    // One-shot trigger mode means each trigger press reads a single barcode.
                    Dictionary<string, object> settingsToSet = new Dictionary<string, object>()
                    {
                        { mSelectedReader.SettingKeys.TriggerScanMode, mSelectedReader.SettingValues.TriggerScanMode_OneShot },
                        { mSelectedReader.SettingKeys.Code128Enabled, true },
                        { mSelectedReader.SettingKeys.Code39Enabled, true },
                        { mSelectedReader.SettingKeys.Ean8Enabled, true },
                        { mSelectedReader.SettingKeys.Ean8CheckDigitTransmitEnabled, true },
                        { mSelectedReader.SettingKeys.Ean13Enabled, true },
                        { mSelectedReader.SettingKeys.Ean13CheckDigitTransmitEnabled, true },
                        { mSelectedReader.SettingKeys.Interleaved25Enabled, true },
                        { mSelectedReader.SettingKeys.Interleaved25MaximumLength, 100 },
                        { mSelectedReader.SettingKeys.RssExpandedEnabled, true },
                        { mSelectedReader.SettingKeys.Postal2DMode, mSelectedReader.SettingValues.Postal2DMode_Usps }
                    };

                    BarcodeReader.Result setResult = await mSelectedReader.SetAsync(settingsToSet);
                    if (setResult.Code != BarcodeReader.Result.Codes.SUCCESS)
                    {
                        throw new Exception("Symbology settings failed. Code:" + setResult.Code + " Message:" + setResult.Message);                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Awaited by OpenBarcodeReader, so this reaches its caller.
                throw new Exception("Symbology settings failed. Message:" + ex.Message, ex.InnerException);
            }            
        }

        #region IDisposable Support
        /// <summary>
        /// Guards against disposing the reader twice.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Every cached reader is disposed, not only the selected one.
                foreach (BarcodeReader brReader in mBarcodeReaders.Values)
                {
                    brReader.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
