using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Reversible encryption of short texts (the stored auto-login password): AES with a key
    /// derived from the given key text and a random salt; the salt and IV travel with the result.
    /// </summary>
    public static class HashingService
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        /// <summary>
        /// Returns Base64 of salt, IV and cipher text.
        /// </summary>
        public static string TwoWayHashEncrypt(string text, string key)
        {
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            using (var aes = Aes.Create())
            using (var derived = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                aes.Key = derived.GetBytes(32);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses TwoWayHashEncrypt with the same key text.
        /// </summary>
        public static string TwoWayHashDecrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);

            using (var aes = Aes.Create())
            using (var derived = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                aes.Key = derived.GetBytes(32);
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
