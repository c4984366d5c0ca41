// Stand-in for what the handheld's Android head registers in DependencyService: the Zebra scanner,
// whose scans come from the console, and the installer behind IAppUpdate.
using System.Reflection;
using ALTALIX.Hardware;
using ALTALIX.Helpers;
using ALTALIX.Updating;

namespace Phone
{
    /// <summary>The Zebra scanner: while open, a scan raises BarcodeScanned off the UI thread, as the device does.</summary>
    public sealed class ZebraScanner : IZebraScanner
    {
        public event BarcodeScannedEventHandler BarcodeScanned;

        public bool IsOpen { get; private set; }

        public bool OpenScanner() => IsOpen = true;

        public void CloseScanner() => IsOpen = false;

        /// <summary>The returned task ends once the scan has been handed to the app.</summary>
        public Task Scan(string strBarcode) =>
            Task.Run(() => BarcodeScanned?.Invoke(this, new BarcodeScannedEventArgs(strBarcode, BarcodeSymbology.Code128)));
    }

    /// <summary>The package installer: the package name and version code come from this program's project file.</summary>
    public sealed class AppUpdate : IAppUpdate
    {
        public static string InstalledPackagePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "update.apk");

        public bool UpdateCapable => true;

        public string GetPackageName() => Metadata("PackageName");

        public int GetPackageVersion() => int.Parse(Metadata("VersionCode"));

        /// <summary>Saves the package where the installer would take it from.</summary>
        public void DoUpdate(byte[] abytApk)
        {
            File.WriteAllBytes(InstalledPackagePath, abytApk);
            Console.WriteLine("(installer: package saved to " + InstalledPackagePath + ")");
        }

        private static string Metadata(string strKey) =>
            typeof(AppUpdate).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == strKey).Value;
    }
}
