/*
 * Encrypts strings to bytes and back with AES, using a key and IV rebuilt from one embedded
 * resource on every call. Text passes through StreamWriter and StreamReader with their default
 * UTF-8 encoding, so a round trip returns the original string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using cpg.Properties;

namespace cpg.utils
{
    public class Encryptor
    {
        public byte[] EncryptString(string value)
        {
            DecodeEncriptionKeyAndIV(out var key, out var IV);

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = IV;
                                
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            sw.Write(value);
                        }
                        // ToArray runs after the writer's using block has disposed the
                        // CryptoStream, which writes the final padded block; a MemoryStream still
                        // returns its bytes after it is closed.
                        return ms.ToArray();
                    }
                }
            }
        }

        public string DecryptString(byte[] encrypted_value)
        {
            DecodeEncriptionKeyAndIV(out var key, out var IV);

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = IV;

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream ms = new MemoryStream(encrypted_value))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cs))
                        {
                            // A wrong key or damaged input usually fails on padding with a
                            // CryptographicException rather than returning text.
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }

        // resource MUST be verified to the UTF8 char[] FIRST or this will result in garbage
        private void DecodeEncriptionKeyAndIV(out byte[] key, out byte[] iv)
        {
            var deobfuscated_arr = resources.ResourceManager.GetObject("encription_key") as byte[];

            // convert back into the UTF8 char array
            var chars = System.Text.Encoding.UTF8.GetChars(deobfuscated_arr);

            // convert back into 16-bit array we started with
            var tmp = new byte[chars.Length * 2];
            // Each char becomes two bytes, high byte first: char 0x1234 yields 0x12 then 0x34.
            for (int i = 0; i < chars.Length; i++)
            {
                tmp[i * 2 + 1] = (byte)(chars[i] & 0xFF);
                tmp[i * 2 + 0] = (byte)(chars[i] >> 8);
            }

            key = new byte[32];
            iv = new byte[16];
            // The first 32 bytes form the 256-bit key and the next 16 the IV, so the resource must
            // decode to at least 24 chars or Array.Copy throws.
            Array.Copy(tmp, key, 32);
            Array.Copy(tmp, 32, iv, 0 , 16);
        }
    }
}
