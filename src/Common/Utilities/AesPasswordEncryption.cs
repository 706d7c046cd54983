using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) encryption. Password blobs are salt (16 bytes), IV (16 bytes) and the
    /// ciphertext, with the key derived from the password and salt (PBKDF2); factory secret blobs
    /// are the IV and the ciphertext under the library's own key. Password-encrypted text is the
    /// Base64 of such a blob; with a salt given apart it is "0654" and the Base64 of IV and
    /// ciphertext.
    /// </summary>
    public static class AesPasswordEncryption
    {
        private const int BlockLength = 16;
        private const int Iterations = 1000;
        private const string SaltedTextMagic = "0654";

        private static readonly byte[] FactorySecret =
            SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("ManagedPrintServices Client Agent factory secret"));

        public static byte[] EncryptWithPassword(string password, byte[] data)
        {
            byte[] salt = RandomBytes();
            return salt.Concat(Encrypt(DeriveKey(password, salt), RandomBytes(), data)).ToArray();
        }

        /// <summary>
        /// Returns null when the blob was not encrypted with this password.
        /// </summary>
        public static byte[] DecryptWithPassword(string password, byte[] blob)
        {
            try
            {
                return Decrypt(DeriveKey(password, blob.Take(BlockLength).ToArray()), blob.Skip(BlockLength).ToArray());
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static byte[] EncryptWithFactorySecret(byte[] data, byte[] ivIn16Bytes) => Encrypt(FactorySecret, ivIn16Bytes, data);

        public static byte[] DecryptWithFactorySecret(byte[] blob) => Decrypt(FactorySecret, blob);

        /// <summary>
        /// Encrypts the text with the password into the Base64 text that DecryptWithPassword reads.
        /// </summary>
        public static string EncryptWithPassword(this string text, string password) =>
            Convert.ToBase64String(EncryptWithPassword(password, Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// Decrypts Base64 text encrypted with the password; text that is not encrypted (keys kept
        /// in the clear) is returned as it is.
        /// </summary>
        public static string DecryptWithPassword(this string content, string password)
        {
            byte[] blob;
            try
            {
                blob = Convert.FromBase64String(content);
            }
            catch (FormatException)
            {
                return content;
            }

            byte[] data = blob.Length > 2 * BlockLength ? DecryptWithPassword(password, blob) : null;
            return data == null ? content : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Decrypts "0654"-marked text whose key comes from the password and the salt given.
        /// </summary>
        public static string DecryptWithPassword(this string content, string password, byte[] salt)
        {
            byte[] blob = Convert.FromBase64String(content.Substring(SaltedTextMagic.Length));
            return Encoding.UTF8.GetString(Decrypt(DeriveKey(password, salt), blob));
        }

        private static byte[] RandomBytes()
        {
            var bytes = new byte[BlockLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                return derive.GetBytes(32);
            }
        }

        private static byte[] Encrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                return iv.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
            }
        }

        private static byte[] Decrypt(byte[] key, byte[] ivAndCiphertext)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key, ivAndCiphertext.Take(BlockLength).ToArray()))
            {
                return decryptor.TransformFinalBlock(ivAndCiphertext, BlockLength, ivAndCiphertext.Length - BlockLength);
            }
        }
    }
}
