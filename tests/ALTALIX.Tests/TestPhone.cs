using System;
using System.IO;
using System.Linq;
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

        /// <summary>Points the app at the server, downloads its data and logs in as operator 1.</summary>
        public static Handheld SignIn(TestServer server)
        {
            Handheld handheld = Connect(server);
            Download(handheld);
            handheld.Tap("Close");
            LogIn(handheld);
            return handheld;
        }

        /// <summary>Starts the app and saves Database Settings for the server, back on the Login page.</summary>
        public static Handheld Connect(TestServer server)
        {
            Handheld handheld = Handheld;
            handheld.Start();
            SaveDatabaseSettings(handheld, server);
            handheld.Answer("OK");
            handheld.Up();
            return handheld;
        }

        /// <summary>Logs in from the Login page as operator 1.</summary>
        public static void LogIn(Handheld handheld)
        {
            handheld.Type("Code", "1");
            handheld.Type("Password", "pass");
            handheld.Tap("Login");
        }

        /// <summary>Opens Download Data from the menu and waits until it has finished.</summary>
        public static string Download(Handheld handheld)
        {
            handheld.Menu("Download Data");
            return WaitForDownload(handheld);
        }

        /// <summary>Waits until Download Data shows its final status.</summary>
        public static string WaitForDownload(Handheld handheld)
        {
            handheld.WaitUntil(() => new[] { "Download Data Completed!", "Download Data Error!", "Error. Please try again!" }.Any(handheld.Screen().Contains));
            return handheld.Screen();
        }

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
