using System;
using System.Numerics;
using System.Xml.Linq;

namespace GalraRix
{
    /// <summary>
    /// Raw (textbook) RSA with a public key: each block is read as a big-endian number m and
    /// turned into m^e mod n, big-endian, without leading zero bytes.
    /// </summary>
    public sealed class RSAEncryption : IDisposable
    {
        private BigInteger modulus;
        private BigInteger exponent;

        /// <summary>
        /// Loads the public key from &lt;RSAKeyValue&gt;&lt;Modulus&gt;..&lt;/Modulus&gt;&lt;Exponent&gt;..&lt;/Exponent&gt;&lt;/RSAKeyValue&gt;.
        /// </summary>
        public void LoadPublicFromXmlString(string xml)
        {
            XElement key = XElement.Parse(xml);
            modulus = FromBigEndian(Convert.FromBase64String(key.Element("Modulus").Value));
            exponent = FromBigEndian(Convert.FromBase64String(key.Element("Exponent").Value));
        }

        /// <summary>
        /// Decrypts one block made with the matching private key.
        /// </summary>
        public byte[] PublicDecryption(byte[] data)
        {
            byte[] result = BigInteger.ModPow(FromBigEndian(data), exponent, modulus).ToByteArray();
            int length = result.Length;
            // ToByteArray is little-endian and may end in a zero sign byte.
            if (length > 1 && result[length - 1] == 0)
                length--;
            Array.Resize(ref result, length);
            Array.Reverse(result);
            return result;
        }

        private static BigInteger FromBigEndian(byte[] bytes)
        {
            // A trailing zero byte after reversing keeps the number unsigned.
            byte[] little = new byte[bytes.Length + 1];
            Array.Copy(bytes, little, bytes.Length);
            Array.Reverse(little, 0, bytes.Length);
            return new BigInteger(little);
        }

        public void Dispose()
        {
        }
    }
}
