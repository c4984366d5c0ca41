/*
 * Drives the start, sign-in and system menu jobs through the simulated handheld: an encrypted
 * launch setting, data download, login checks, settings that persist across a restart, the log
 * list, a downloaded menu, and Exit. Most tests start a TestServer and use TestPhone helpers to
 * connect or sign in. The settings tests turn the scanner switch a second time at the end to leave
 * it as they found it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ALTALIX.Helpers;
using Newtonsoft.Json;
using Phone;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Sign-in and system jobs, driven through App as the handheld stand-in hosts it.</summary>
    public class SignInJobTests
    {
        /// <summary>Encrypts a launch setting in the layout Security.Decrypt reads: salt, 4 bytes, AES ciphertext.</summary>
        private static string EncryptLaunchSetting(string strPlain)
        {
            // A new random 16-byte salt is used each time. The key and IV are drawn in turn from
            // one PBKDF2 stream (1000 SHA-1 iterations over App.PASSWORD), key first and then IV,
            // so they are different bytes.
            byte[] abytSalt = RandomNumberGenerator.GetBytes(16);
            using var rfc2898DeriveBytes = new Rfc2898DeriveBytes(App.PASSWORD, abytSalt, 1000, HashAlgorithmName.SHA1);
            using Aes aes = Aes.Create();
            aes.Key = rfc2898DeriveBytes.GetBytes(16);
            aes.IV = rfc2898DeriveBytes.GetBytes(16);
            // EncryptCbc applies PKCS7 padding by default, so the ciphertext length is rounded up
            // to a multiple of 16 bytes.
            byte[] abytCipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(strPlain), aes.IV);
            var ms = new MemoryStream();
            ms.Write(abytSalt);
            // Four zero bytes fill the gap the layout puts between the salt and the ciphertext.
            ms.Write(new byte[4]);
            ms.Write(abytCipher);
            return Convert.ToBase64String(ms.ToArray());
        }

        [Fact]
        public void LaunchSettingFillsTheDatabaseSettings()
        {
            // On port 1433 ServerName is plain "localhost" with no port, which the Server Name
            // assertion below depends on.
            using var server = new TestServer(1433);
            Handheld handheld = TestPhone.Handheld;
            // The encrypted connection string, followed by an extra comma field, is passed as the
            // launch setting, and it fills the Database Settings fields.
            handheld.Start(EncryptLaunchSetting(server.ConnectionString() + ",unused"));

            handheld.Menu("Database Settings");
            string strScreen = handheld.Screen();
            // The line break right after "localhost" shows that no port was appended to the server
            // name.
            Assert.Contains("'Server Name': localhost" + Environment.NewLine, strScreen);
            Assert.Contains("'Database Name': WMS", strScreen);
            Assert.Contains("'Login User': wms", strScreen);
            handheld.Tap("Test & Save");
            Assert.Equal("Tested Successfully!", handheld.Alert.Message);
            handheld.Answer("OK");
        }

        [Fact]
        public void DownloadDataReportsEachTableAndSetsMenuAndCompany()
        {
            using var server = new TestServer();
            // Dropping Customer makes that one table fail to download while every other table
            // still reports Done.
            server.Execute("DROP TABLE [Customer];");
            Handheld handheld = TestPhone.Connect(server);

            string strScreen = TestPhone.Download(handheld);
            Assert.Contains("Download Data Completed!", strScreen);
            foreach (string strTable in new[] { "Config", "Employee", "Warehouse", "Location", "Status", "SampleState" })
            {
                // Each table is reported as "->", its name, a CRLF and then its outcome.
                Assert.Contains("->" + strTable + "\r\nDone", strScreen);
            }
            Assert.Contains("->Customer\r\nFailed: ", strScreen);
            // Both menus are serialized to JSON so they are compared by content rather than by
            // reference.
            Assert.Equal(JsonConvert.SerializeObject(TabViewDefiner.DefaultMainMenu()), JsonConvert.SerializeObject(AppSettings.MainMenuItems));

            // The Login page reads the licensed company when it is built: the next start shows it.
            handheld.Tap("Close");
            // Restarting rebuilds the Login page, which shows the company name saved during the
            // download.
            handheld.Start();
            Assert.Contains("Acme Grain Ltd", handheld.Screen());
        }

        [Fact]
        public void DownloadDataWithNoServerSaysItCannotConnect()
        {
            Handheld handheld = TestPhone.Handheld;
            handheld.Start();
            // This connection string points at port 9, where the test starts no server, so the
            // download cannot connect.
            AppSettings.SQLConnectionString = "Data Source=localhost,9;Initial Catalog=WMS;User ID=wms;Password=secret";

            Assert.Contains("Unable to connect to SQL Server.", TestPhone.Download(handheld));
        }

        [Fact]
        public void LoginAlertsOnBadEntriesAndOpensTheMainMenu()
        {
            using var server = new TestServer();
            Handheld handheld = TestPhone.SignIn(server);
            string strScreen = handheld.Screen();
            Assert.Contains("=== Main Menu ===", strScreen);
            Assert.Contains("-- tab Outgoing --", strScreen);
            Assert.Contains("<Order Picking>", strScreen);

            handheld.Menu("Log Out");
            Assert.Equal("Are you sure you want to log out?", handheld.Alert.Message);
            handheld.Answer("YES");
            Assert.Contains("=== Login ===", handheld.Screen());

            // Each tuple holds a code, a password and the expected alert: empty code, empty
            // password, unknown code, wrong password. After each alert the Login page must still
            // be showing.
            foreach ((string strCode, string strPassword, string strAlert) in new[] {
                ("", "pass", "Please enter a valid Operator Code!"), ("1", "", "Please enter a valid Password!"),
                ("9", "pass", "Invalid Operator Code or Password!"), ("1", "wrong", "Invalid Operator Code or Password!") })
            {
                handheld.Type("Code", strCode);
                handheld.Type("Password", strPassword);
                handheld.Tap("Login");
                Assert.Equal(strAlert, handheld.Alert?.Message);
                handheld.Answer("Ok");
                Assert.Contains("=== Login ===", handheld.Screen());
            }
        }

        [Fact]
        public void SettingsShowOperatorAndKeepDeviceNameAndScannerAfterRestart()
        {
            using var server = new TestServer();
            Handheld handheld = TestPhone.SignIn(server);
            handheld.Menu("Settings");
            string strScreen = handheld.Screen();
            Assert.Contains("Ann Smith", strScreen);
            Assert.Contains("Version:" + Environment.NewLine + "  " + Xamarin.Essentials.AppInfo.VersionString + Environment.NewLine, strScreen);

            // The device name field is found by its placeholder text.
            handheld.Type("(e.g. Android Scanner)", "Dock 4");
            handheld.Toggle("#swtIsZebraScanner");
            // Restarting and logging in again shows that the device name and the switch were saved
            // rather than kept only in memory.
            handheld.Start();
            TestPhone.LogIn(handheld);
            handheld.Menu("Settings");
            strScreen = handheld.Screen();
            Assert.Contains("Dock 4", strScreen);
            // Turning the switch again leaves it as it was before this test.
            Assert.Contains("switch off", strScreen);
            handheld.Toggle("#swtIsZebraScanner");
        }

        [Fact]
        public void LogsListAScreensErrorShowItOnTapAndClear()
        {
            using var server = new TestServer();
            // A MainMenuItems value that is not valid JSON makes the download show an error and
            // log a JsonReaderException.
            server.Execute("INSERT INTO [Config] ([ConfigName],[ConfigValue]) VALUES ('MainMenuItems','not a menu');");
            Handheld handheld = TestPhone.Connect(server);
            handheld.Menu("Download Data");
            // The download runs in the background, so the test waits for the alert first and then
            // for the download to finish.
            Assert.True(handheld.WaitUntil(() => handheld.Alert != null));
            Assert.Equal("Error", handheld.Alert.Title);
            handheld.Answer("Ok");
            TestPhone.WaitForDownload(handheld);

            handheld.Menu("Settings");
            handheld.Tap("Logs");
            Assert.Contains(" 1. ", handheld.Screen());
            // Tapping the first log row shows the logged exception, type first, in an alert titled
            // "Log".
            handheld.TapRow("1", 1);
            Assert.Equal("Log", handheld.Alert.Title);
            Assert.StartsWith("JsonReaderException: ", handheld.Alert.Message);
            handheld.Answer("Ok");

            // Clear removes every entry, so no numbered row is left.
            handheld.Tap("Clear");
            Assert.DoesNotContain(" 1. ", handheld.Screen());
        }

        [Fact]
        public void ValidationOpensFromTheDownloadedMenuAndExitEndsTheApp()
        {
            using var server = new TestServer();
            // One tab holding Validation and Log Out is serialized and stored as MainMenuItems,
            // and it replaces the default menu at sign-in.
            var lstMenu = new List<TabViewDefiner.Tab> { new TabViewDefiner.Tab { TabName = "Checks", TabTitle = "Checks", TabIcon = "check", TabItems = new List<string> { "Validation", "Log Out" } } };
            server.Execute("INSERT INTO [Config] ([ConfigName],[ConfigValue]) VALUES ('MainMenuItems', @Menu);", new SqlParameter("@Menu", JsonConvert.SerializeObject(lstMenu)));
            Handheld handheld = TestPhone.SignIn(server);
            Assert.Contains("-- tab Checks --", handheld.Screen());

            handheld.Tap("Validation");
            // Top is the page now on top of the navigation stack.
            Assert.IsType<ALTALIX.Views.Validation.ValidationPage>(handheld.Top);

            handheld.Menu("Exit");
            // Exit ends the app, which the handheld records in HasQuit.
            Assert.True(handheld.HasQuit);
        }
    }
}
