/*
 * Checks that the two registration models refuse to start, how RegSys4 service messages map to
 * error codes, when UpdateInfo reports an update, and that Encryption round-trips text only with
 * the same password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;
using Ralbevel.ApplicationAssembly;
using Ralbevel.Exceptions;
using Ralbevel.Registration;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using Xunit;

namespace Tests.SyreFen
{
    public class RegistrationTests
    {
        public RegistrationTests()
        {
            Program.EnsureEntryAssembly();
        }

        [Fact]
        public void WithoutTheLicenceComponentBothModelsRefuseToStart()
        {
            // In this test process both constructors are expected to throw
            // MissingComponentException.
            Assert.Throws<MissingComponentException>(() => new RegSys(2, 5));
            Assert.Throws<MissingComponentException>(() => new RegSys4());
        }

        /// <summary>
        /// Matching is exact and case-sensitive: lower-case text, an unlisted message and null all
        /// map to UNKNOWN.
        /// </summary>
        [Theory]
        [InlineData("E_LICENSE_ALREADY_EXISTS", RegSys4Exception.REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS)]
        [InlineData("E_INTERNET_CONNECTION_REQUIRED", RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)]
        [InlineData("E_TIME_STAMP", RegSys4Exception.REGSYS4_ERRORCODES.TIME_STAMP)]
        [InlineData("E_MAX_REGISTRATIONS_EXCEEDED", RegSys4Exception.REGSYS4_ERRORCODES.MAX_REGISTRATIONS_EXCEEDED)]
        [InlineData("e_time_stamp", RegSys4Exception.REGSYS4_ERRORCODES.UNKNOWN)]
        [InlineData("E_INVALID_SERIAL", RegSys4Exception.REGSYS4_ERRORCODES.UNKNOWN)]
        [InlineData(null, RegSys4Exception.REGSYS4_ERRORCODES.UNKNOWN)]
        public void ServiceMessagesMapToErrorCodes(string message, RegSys4Exception.REGSYS4_ERRORCODES expected)
        {
            Assert.Equal(expected, RegSys4Exception.GetRegSys4Error(message).Error);
        }

        [Theory]
        [InlineData(1, "http://www.vendor.example/setup.exe", true)]
        [InlineData(1, "ftp://www.vendor.example/setup.exe", true)]
        [InlineData(0, "http://www.vendor.example/setup.exe", false)]
        [InlineData(-1, "http://www.vendor.example/setup.exe", false)]
        [InlineData(1, "setup.exe", false)]
        [InlineData(1, "", false)]
        public void AnUpdateIsAvailableOnlyForANewerVersionThanInstallXmlWithAValidUrl(int majorStep, string url, bool expected)
        {
            // The installed version comes from install.xml beside the test binaries; UpdateInfo is
            // expected to report the same string.
            string setupVersion = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml"))
                .Root.Element("SetupVersion").Attribute("Value").Value;
            var installed = new Version(setupVersion);
            var offered = new Version(installed.Major + majorStep, installed.Minor, installed.Build, installed.Revision);

            var info = new UpdateInfo(offered.ToString(), url, "", "");

            Assert.Equal(setupVersion, info.InstalledVersion);
            // An update needs both a newer version and a valid absolute URL. An equal or older
            // version, a relative URL or an empty URL gives false.
            Assert.Equal(expected, info.IsUpdateAvailable);
        }

        [Fact]
        public void EncryptedTextComesBackOnlyWithTheSamePassword()
        {
            string cipher = Encryption.EncryptString("ftp://profiles.example/list", Encryption.c_sCryptKey);

            Assert.NotEqual("ftp://profiles.example/list", cipher);
            Assert.Equal("ftp://profiles.example/list", Encryption.DecryptString(cipher, Encryption.c_sCryptKey));
            // A wrong password throws CryptographicException rather than returning altered text.
            Assert.Throws<CryptographicException>(() => Encryption.DecryptString(cipher, "another password"));
        }
    }
}
