// Stand-in for Honeywell's scanner SDK (the device is not here): readers open, close, enable and
// take settings with SUCCESS, and PressTrigger stands for the device's trigger button, handing a
// scan to every open, enabled reader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Honeywell.AIDC.CrossPlatform
{
    public enum BarcodeSymbologies { Unknown, Code39, Code128, Gs1128, DataMatrix, Ean13, Ean8, Interleaved2Of5, PDF417, MicroPdf417, Qr, Upca, Upce }

    public class BarcodeDataArgs : EventArgs
    {
        public BarcodeDataArgs(string data, BarcodeSymbologies symbologyType)
        {
            Data = data;
            SymbologyType = symbologyType;
        }

        public string Data { get; }
        public BarcodeSymbologies SymbologyType { get; }
    }

    public class BarcodeReader : IDisposable
    {
        private static readonly List<BarcodeReader> ms_lstReaders = new List<BarcodeReader>();

        private bool m_blnEnabled = true;

        /// <summary>
        /// The name and context are ignored here, so every opened reader takes the same simulated
        /// trigger. The SDK opens the named scanner.
        /// </summary>
        public BarcodeReader(string readerName, object context)
        {
        }

        public event EventHandler<BarcodeDataArgs> BarcodeDataReady;

        public bool IsReaderOpened { get; private set; }
        public Keys SettingKeys { get; } = new Keys();
        public Values SettingValues { get; } = new Values();

        /// <summary>The trigger button: the scan goes to every open, enabled reader.</summary>
        public static void PressTrigger(string data, BarcodeSymbologies symbology = BarcodeSymbologies.Code128)
        {
            List<BarcodeReader> lstReaders;
            lock (ms_lstReaders)
            {
                lstReaders = ms_lstReaders.Where(r => r.m_blnEnabled).ToList();
            }
            foreach (BarcodeReader reader in lstReaders)
            {
                reader.BarcodeDataReady?.Invoke(reader, new BarcodeDataArgs(data, symbology));
            }
        }

        public Task<Result> OpenAsync()
        {
            if (IsReaderOpened)
            {
                return Task.FromResult(new Result(Result.Codes.READER_ALREADY_OPENED, "Reader already opened"));
            }
            IsReaderOpened = true;
            m_blnEnabled = true;
            lock (ms_lstReaders)
            {
                ms_lstReaders.Add(this);
            }
            return Task.FromResult(Result.Success);
        }

        public Task<Result> CloseAsync()
        {
            IsReaderOpened = false;
            lock (ms_lstReaders)
            {
                ms_lstReaders.Remove(this);
            }
            return Task.FromResult(Result.Success);
        }

        public Task<Result> EnableAsync(bool enable)
        {
            m_blnEnabled = enable;
            return Task.FromResult(Result.Success);
        }

        public Task<Result> SoftwareTriggerAsync(bool on)
        {
            // Does nothing here but report SUCCESS, so no scan follows. On a device this call
            // drives the scanner's trigger from software.
            return Task.FromResult(Result.Success);
        }

        public Task<Result> SetAsync(Dictionary<string, object> settings)
        {
            // Settings are accepted and dropped here, so turning a symbology off changes nothing.
            // On a device they configure the scanner.
            return Task.FromResult(Result.Success);
        }

        public void Dispose()
        {
            CloseAsync();
        }

        public class Result
        {
            public enum Codes { SUCCESS, READER_ALREADY_OPENED }

            internal static Result Success => new Result(Codes.SUCCESS, "");

            public Result(Codes code, string message)
            {
                Code = code;
                Message = message;
            }

            public Codes Code { get; }
            public string Message { get; }
        }

        public class Keys
        {
            public string TriggerScanMode => "TriggerScanMode";
            public string Code128Enabled => "Code128Enabled";
            public string Code39Enabled => "Code39Enabled";
            public string Ean8Enabled => "Ean8Enabled";
            public string Ean8CheckDigitTransmitEnabled => "Ean8CheckDigitTransmitEnabled";
            public string Ean13Enabled => "Ean13Enabled";
            public string Ean13CheckDigitTransmitEnabled => "Ean13CheckDigitTransmitEnabled";
            public string Interleaved25Enabled => "Interleaved25Enabled";
            public string Interleaved25MaximumLength => "Interleaved25MaximumLength";
            public string RssExpandedEnabled => "RssExpandedEnabled";
            public string Postal2DMode => "Postal2DMode";
        }

        public class Values
        {
            public string TriggerScanMode_OneShot => "OneShot";
            public string Postal2DMode_Usps => "Usps";
        }
    }
}
