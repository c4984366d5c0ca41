/*
 * Starts the app without signing in, checks that the Login page shows the version text, then saves
 * working Database Settings and tests them again with a wrong password.
 */
using ALTALIX.Helpers;
using Phone;
using Xamarin.Essentials;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>The start: the Login page, its alerts, and Database Settings' test of the server.</summary>
    public class StartJobTests
    {
        [Fact]
        public void StartShowsLoginAndDatabaseSettingsTestsTheServer()
        {
            using var server = new TestServer();
            Handheld handheld = TestPhone.Handheld;
            handheld.Start();

            string strScreen = handheld.Screen();
            Assert.Contains("=== Login ===", strScreen);
            Assert.Contains("Ver " + AppInfo.VersionString, strScreen);

            // The helper enters the server's details and taps Test & Save. On success the
            // connection string is stored in AppSettings.
            TestPhone.SaveDatabaseSettings(handheld, server);
            Assert.Equal("Tested Successfully!", handheld.Alert.Message);
            handheld.Answer("OK");
            Assert.Equal(server.ConnectionString(), AppSettings.SQLConnectionString);

            // Only the password changes, so the failed test comes from the server refusing the
            // login.
            handheld.Type("Password", "wrong");
            handheld.Tap("Test & Save");
            Assert.Equal("Tested Failed!", handheld.Alert.Message);
            handheld.Answer("OK");
        }
    }
}
