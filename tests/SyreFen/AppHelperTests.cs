/*
 * Checks AppHelper's registry settings under the program key, the hive order of GetRegistryString,
 * EMPath.GetUniqueFilePath and IsValidUrl. The constructor makes this assembly the entry assembly,
 * which gives the key its name, and creates a fresh temp folder. Dispose deletes the key from both
 * hives and removes the folder, so every test starts without stored values or files.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using Xunit;

namespace Tests.SyreFen
{
    public class AppHelperTests : IDisposable
    {
        // The program's key: company and title of the entry assembly, this one (see Program.cs).
        private const string ProgramKey = @"Software\Tests\Tests";

        /// <summary>
        /// A new GUID per test instance gives each test its own empty folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public AppHelperTests()
        {
            Program.EnsureEntryAssembly();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown when the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(ProgramKey, false);
            Registry.Users.DeleteSubKeyTree(ProgramKey, false);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingsAreWrittenToTheProgramsKeyAndReadBackWithDefaultsForMissingOnes()
        {
            // A missing value returns the given default 3; an empty section reads the program key
            // itself.
            Assert.Equal(3, AppHelper.Instance.GetRegistryInt("Settings", "MaxParallelDownloads", 3, null));
            Assert.Null(AppHelper.Instance.GetRegistryString("", "Key", null, null));

            AppHelper.Instance.SetRegistryInt("Settings", "MaxParallelDownloads", 5);
            // A null section writes at the program key itself, and the empty section below reads
            // it back there.
            AppHelper.Instance.SetRegistryString(null, "Key", "AAAAAA-BBBBBB");

            using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(ProgramKey + @"\Settings"))
            {
                // The value is stored as a DWORD, so it comes back as a boxed int equal to 5.
                Assert.Equal(5, settings.GetValue("MaxParallelDownloads"));
            }
            Assert.Equal(5, AppHelper.Instance.GetRegistryInt("Settings", "MaxParallelDownloads", 3, null));
            Assert.Equal("AAAAAA-BBBBBB", AppHelper.Instance.GetRegistryString("", "Key", null, null));
            // Key exists only at the program key, not under Settings, so the default is returned.
            Assert.Equal("fallback", AppHelper.Instance.GetRegistryString("Settings", "Key", "fallback", null));
        }

        [Fact]
        public void TheFirstHiveThatHoldsTheValueWins()
        {
            using (RegistryKey key = Registry.Users.CreateSubKey(ProgramKey))
            {
                key.SetValue("BuyURL", "http://shop.example/users");
            }
            AppHelper.Instance.SetRegistryString("", "BuyURL", "http://shop.example/user");

            // Hives are tried in the order given, and the first one holding the value wins.
            // LocalMachine has no value, so Users answers; TrialURL is in neither hive, so the
            // default null comes back.
            Assert.Equal("http://shop.example/users", AppHelper.Instance.GetRegistryString("", "BuyURL", null, Registry.Users, Registry.CurrentUser));
            Assert.Equal("http://shop.example/user", AppHelper.Instance.GetRegistryString("", "BuyURL", null, Registry.CurrentUser, Registry.Users));
            Assert.Equal("http://shop.example/users", AppHelper.Instance.GetRegistryString("", "BuyURL", null, Registry.LocalMachine, Registry.Users));
            Assert.Null(AppHelper.Instance.GetRegistryString("", "TrialURL", null, Registry.Users, Registry.CurrentUser));
        }

        [Fact]
        public void AUniqueFilePathNumbersTheNameUntilNoFileIsThere()
        {
            string path = Path.Combine(folder, "clip.mp3");

            // With no file at the path, the path is returned unchanged.
            Assert.Equal(path, EMPath.GetUniqueFilePath(path));
            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(folder, "clip (1).mp3"), "");
            // clip.mp3 and clip (1).mp3 both exist, so the next number, 2, is placed before the
            // extension.
            Assert.Equal(Path.Combine(folder, "clip (2).mp3"), EMPath.GetUniqueFilePath(path));
        }

        [Theory]
        [InlineData("http://www.vendor.example/buy", true)]
        [InlineData("https://www.vendor.example/buy?id=1", true)]
        [InlineData("ftp://www.vendor.example/setup.exe", true)]
        [InlineData("www.vendor.example/buy", false)]
        [InlineData("file:///tmp/setup.exe", false)]
        [InlineData("mailto:shop@vendor.example", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void OnlyAbsoluteHttpHttpsAndFtpUrlsAreValid(string url, bool expected)
        {
            // IsValidUrl is an extension method, so a null url reaches it without a
            // NullReferenceException and gives false.
            Assert.Equal(expected, url.IsValidUrl());
        }
    }
}
