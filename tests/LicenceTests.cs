using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using GalraRix;
using Xunit;

namespace Tests
{
    public class LicenceTests
    {
        [Fact]
        public void BlockEncryptedWithPrivateKeyComesBackThroughPublicDecryption()
        {
            using (var provider = new RSACryptoServiceProvider(1024))
            {
                RSAParameters key = provider.ExportParameters(true);
                // A leading byte >= 0x80 checks that numbers are read and written unsigned.
                byte[] text = Encoding.UTF8.GetBytes("é2,3,1,developer,[HSI[");
                byte[] cipher = BigInteger.ModPow(Number(text), Number(key.D), Number(key.Modulus)).ToByteArray();
                byte[] block = new byte[128];
                for (int i = 0; i < 128 && i < cipher.Length; i++)
                    block[127 - i] = cipher[i];

                using (var rsa = new RSAEncryption())
                {
                    rsa.LoadPublicFromXmlString(provider.ToXmlString(false));
                    Assert.Equal(text, rsa.PublicDecryption(block));
                }
            }
        }

        [Fact]
        public void WithoutAValidLicenceEveryConstructionAndExtensionCheckIsRefused()
        {
            string code = SemDevice.License.LicenseCode;
            try
            {
                foreach (string licence in new[] { string.Empty, "not a licence" })
                {
                    SemDevice.License.LicenseCode = licence;
                    Assert.Throws<BadLicenseException>(() => new SemDevice());
                    Assert.Throws<BadLicenseException>(() => SemDevice.License.ValidateExtension("HSI"));
                }
            }
            finally
            {
                SemDevice.License.LicenseCode = code;
            }
        }

        private static BigInteger Number(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }
    }
}
