/*
 * Checks three things: that byte-array Triple DES decryption returns exactly the plain bytes, that
 * IPv4 strings with an octet outside 0 to 255 are refused, and how file names with several dots or
 * no dot are split.
 */
using System.Text;
using Xunit;

namespace Toolbox.Utils.Tests
{
    public class DecryptionIpAddressAndFileNameTests
    {
        [Fact]
        public void TripleDesByteDecryptGivesBackExactlyThePlainBytes()
        {
            // The key is 24 bytes and the IV 8, the sizes Triple DES takes. The decrypted array
            // must equal the plain bytes with nothing appended.
            var key = Encoding.ASCII.GetBytes("0123456789abcdefABCDEFGH");
            var iv = Encoding.ASCII.GetBytes("12345678");
            var plain = Encoding.UTF8.GetBytes("<LicenseInfo/>");
            var encrypted = Encryption.TripleDESEncrypt(plain, key, iv);
            Assert.Equal(plain, Encryption.TripleDESDecrypt(encrypted, key, iv));
        }

        [Fact]
        public void IpAddressWithOctetOutsideByteRangeIsInvalid()
        {
            Assert.True(Misc.IsIPaddressValid("10.0.0.255"));
            Assert.False(Misc.IsIPaddressValid("10.0.0.256"));
            Assert.False(Misc.IsIPaddressValid("10.0.-1.1"));
            // An address that fails validation converts to 0.
            Assert.Equal(0u, Misc.GetIPaddressU32("192.168.300.1"));
        }

        [Fact]
        public void FileNameParseKeepsBaseNameWithSeveralDotsOrNoExtension()
        {
            var parse = new FileNameParse("C:\\data\\rec.2020.edf");
            Assert.Equal("rec.2020", parse.FileNameNaked);
            Assert.Equal("edf", parse.Extension);
            parse = new FileNameParse("C:\\data\\README");
            Assert.Equal("README", parse.FileNameNaked);
            Assert.Equal("", parse.Extension);
        }
    }
}
