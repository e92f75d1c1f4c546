/*
 * Checks Encryptor round trips. Two strings encrypted by one instance decrypt back, give different
 * bytes, and differ from their plain UTF-8 bytes. Changing the last byte or cutting off the last
 * 16 bytes must make DecryptString throw a CryptographicException.
 */
using System.Security.Cryptography;
using System.Text;
using cpg.utils;
using Xunit;

namespace tests
{
    public class EncryptorTests
    {
        [Fact]
        public void StringsComeBackFromEncryption()
        {
            var encryptor = new Encryptor();
            byte[] first = encryptor.EncryptString("first secret");
            byte[] second = encryptor.EncryptString("another one");

            Assert.Equal("first secret", encryptor.DecryptString(first));
            Assert.Equal("another one", encryptor.DecryptString(second));
            Assert.NotEqual(first, second);
            Assert.NotEqual(Encoding.UTF8.GetBytes("first secret"), first);
        }

        [Fact]
        public void AlteredOrCutBytesDoNotDecrypt()
        {
            var encryptor = new Encryptor();
            byte[] encrypted = encryptor.EncryptString("some secret text");

            byte[] altered = (byte[])encrypted.Clone();
            // Flipping bits in the last byte tests a change at the end, and dropping 16 bytes
            // tests a short input.
            altered[altered.Length - 1] ^= 0x5A;
            byte[] cut = new byte[encrypted.Length - 16];
            System.Array.Copy(encrypted, cut, cut.Length);

            Assert.ThrowsAny<CryptographicException>(() => encryptor.DecryptString(altered));
            Assert.ThrowsAny<CryptographicException>(() => encryptor.DecryptString(cut));
        }
    }
}
