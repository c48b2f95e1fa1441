using System;
using System.Security.Cryptography;
using Ralbevel.ApplicationAssembly;
using Ralbevel.Exceptions;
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
            Assert.Throws<MissingComponentException>(() => new RegSys(2, 5));
            Assert.Throws<MissingComponentException>(() => new RegSys4());
        }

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

        [Fact]
        public void EncryptedTextComesBackOnlyWithTheSamePassword()
        {
            string cipher = Encryption.EncryptString("ftp://profiles.example/list", Encryption.c_sCryptKey);

            Assert.NotEqual("ftp://profiles.example/list", cipher);
            Assert.Equal("ftp://profiles.example/list", Encryption.DecryptString(cipher, Encryption.c_sCryptKey));
            Assert.Throws<CryptographicException>(() => Encryption.DecryptString(cipher, "another password"));
        }
    }
}
