/*
 * Tests Check for Updates by placing a package file named from the app's package name and a
 * version number into TestPhone.PackageFolder, then answering the prompts. The current version
 * plus one leads to a download and install, confirmed by comparing the installed bytes. The same
 * version gives the latest-version alert. Each test deletes its package in finally so that it
 * cannot affect the other test.
 */
using System;
using System.IO;
using System.Threading;
using Phone;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Check for Updates: prompt, download and install, or the latest-version answer.</summary>
    public class UpdateJobTests
    {
        private static Handheld StartPastTimedCheck()
        {
            Handheld handheld = TestPhone.Handheld;
            handheld.Start();
            // The timed check runs once, 5 seconds after the first start; wait it out so its prompt cannot interleave.
            TimeSpan tsLeft = handheld.FirstStart.AddSeconds(6) - DateTime.Now;
            if (tsLeft > TimeSpan.Zero) Thread.Sleep(tsLeft);
            // Settle lets pending work on the handheld finish before the test continues.
            handheld.Settle();
            return handheld;
        }

        [Fact]
        public void CheckForUpdatesDownloadsAndInstallsANewerPackage()
        {
            Handheld handheld = StartPastTimedCheck();
            var auUpdate = new AppUpdate();
            string strPackage = Path.Combine(TestPhone.PackageFolder, auUpdate.GetPackageName() + "_" + (auUpdate.GetPackageVersion() + 1) + ".apk");
            // Seed 1 makes the 50000 pseudo-random bytes repeatable, and the installed package
            // must match them byte for byte.
            byte[] abytPackage = new byte[50000];
            new Random(1).NextBytes(abytPackage);
            File.WriteAllBytes(strPackage, abytPackage);
            try
            {
                handheld.Menu("Check for Updates");
                Assert.Equal("There is an update available! Do you wish to install?", handheld.Alert.Message);
                handheld.Answer("Yes");

                // The install finishes asynchronously, so the test waits until the Return to App
                // button appears.
                Assert.True(handheld.WaitUntil(() => handheld.Screen().Contains("<Return to App>" + Environment.NewLine)));
                Assert.Equal(abytPackage, File.ReadAllBytes(AppUpdate.InstalledPackagePath));
                handheld.Tap("Return to App");
                Assert.Contains("=== Login ===", handheld.Screen());
            }
            finally
            {
                File.Delete(strPackage);
            }
        }

        [Fact]
        public void CheckForUpdatesSaysLatestWithNoNewerPackage()
        {
            Handheld handheld = StartPastTimedCheck();
            var auUpdate = new AppUpdate();
            string strPackage = Path.Combine(TestPhone.PackageFolder, auUpdate.GetPackageName() + "_" + auUpdate.GetPackageVersion() + ".apk");
            // The version equals the installed one, so the package's contents are never read and
            // ten bytes are enough.
            File.WriteAllBytes(strPackage, new byte[10]);
            try
            {
                handheld.Menu("Check for Updates");
                Assert.Equal("You are already using the latest version.", handheld.Alert.Message);
                handheld.Answer("Ok");
            }
            finally
            {
                File.Delete(strPackage);
            }
        }
    }
}
