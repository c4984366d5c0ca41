using System;
using System.IO;
using Phone;
using UpdateServerStandIn;

namespace ALTALIX.Tests
{
    /// <summary>The one handheld stand-in of the test process; its app data lives in a fresh folder.</summary>
    public static class TestPhone
    {
        private static readonly Lazy<Handheld> ms_lazyHandheld = new Lazy<Handheld>(() =>
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "altalix-tests-" + Guid.NewGuid()));
            // The app's update requests reach the update server stand-in through the proxy setting.
            Directory.CreateDirectory(PackageFolder);
            Updates = new UpdateServer(0, PackageFolder);
            Environment.SetEnvironmentVariable("http_proxy", "http://localhost:" + Updates.Port);
            return new Handheld();
        });

        public static Handheld Handheld => ms_lazyHandheld.Value;

        /// <summary>The update server's package folder; empty but while a test puts a package there.</summary>
        public static string PackageFolder { get; } = Path.Combine(Path.GetTempPath(), "altalix-packages-" + Guid.NewGuid());

        public static UpdateServer Updates { get; private set; }

        /// <summary>Fills Database Settings with the server's values and saves them.</summary>
        public static void SaveDatabaseSettings(Handheld handheld, TestServer server, string strPassword = TestServer.Password)
        {
            handheld.Menu("Database Settings");
            handheld.Type("Server Name", server.ServerName);
            handheld.Type("Database Name", TestServer.Database);
            handheld.Type("Login User", TestServer.Login);
            handheld.Type("Password", strPassword);
            handheld.Tap("Test & Save");
        }
    }
}
