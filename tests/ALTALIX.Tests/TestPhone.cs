using System;
using System.IO;
using Phone;

namespace ALTALIX.Tests
{
    /// <summary>The one handheld stand-in of the test process; its app data lives in a fresh folder.</summary>
    public static class TestPhone
    {
        private static readonly Lazy<Handheld> ms_lazyHandheld = new Lazy<Handheld>(() =>
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "altalix-tests-" + Guid.NewGuid()));
            // The app's update check goes through this proxy; nothing listens there unless a test starts the update server.
            Environment.SetEnvironmentVariable("http_proxy", "http://localhost:9");
            return new Handheld();
        });

        public static Handheld Handheld => ms_lazyHandheld.Value;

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
