/*
 * Decrypts a Base64 string with a password. The decoded bytes are laid out as a 16-byte salt, then
 * 4 more bytes, then the AES ciphertext. The salt and password go through Rfc2898DeriveBytes
 * (PBKDF2) to produce a 16-byte key and a 16-byte IV. The plaintext bytes are decoded as UTF-8.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ALTALIX.Helpers
{
    /// <summary>
    /// Security Class.
    /// </summary>
    sealed class Security
    {
        /// <summary>
        /// The private constructor means no instance can be created, so Decrypt is only called
        /// statically.
        /// </summary>
        private Security()
        {
        }

        /// <summary>
        /// Returns cipher decrypted with the given password.
        /// </summary>
        /// <param name="strCipherText">The Cipher Text.</param>
        /// <param name="strPassword">The Password.</param>
        public static string Decrypt(string strCipherText, string strPassword)
        {
            var cipherBytes = Convert.FromBase64String(strCipherText);

            var saltStringBytes = new byte[16];
            var ivStringBytes = new byte[4];
            // Worked example: 52 decoded bytes give 16 + 4 + 32 ciphertext bytes. Input shorter
            // than 20 bytes makes this length negative, and the array allocation throws.
            var cipherTextBytes = new byte[cipherBytes.Length - saltStringBytes.Length - ivStringBytes.Length];
            Array.Copy(cipherBytes, 0, saltStringBytes, 0, saltStringBytes.Length);
            Array.Copy(cipherBytes, saltStringBytes.Length, ivStringBytes, 0, ivStringBytes.Length);
            Array.Copy(cipherBytes, saltStringBytes.Length + ivStringBytes.Length, cipherTextBytes, 0, cipherBytes.Length - saltStringBytes.Length - ivStringBytes.Length);

            byte[] keyBytes;
            byte[] ivBytes;
            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(strPassword, saltStringBytes))
            {
                // The key and IV come from one derived stream, in this order. Swapping these two
                // calls or changing their sizes gives different bytes and breaks decryption.
                keyBytes = rfc2898DeriveBytes.GetBytes(128 / 8);
                ivBytes = rfc2898DeriveBytes.GetBytes(128 / 8);
            }

            byte[] cipher;

            using (var ms = new MemoryStream())
            {
                using (var aesCryptoServiceProvider = new AesCryptoServiceProvider())
                using (var cs = new CryptoStream(ms, aesCryptoServiceProvider.CreateDecryptor(keyBytes, ivBytes), CryptoStreamMode.Write))
                {
                    cs.Write(cipherTextBytes, 0, cipherTextBytes.Length);
                    // Writes the last block and removes the padding before ms is read. A wrong
                    // password usually fails here.
                    cs.FlushFinalBlock();
                }
                cipher = ms.ToArray();
            }

            return Encoding.UTF8.GetString(cipher);
        }
    }
}
