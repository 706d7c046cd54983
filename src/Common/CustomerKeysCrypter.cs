/*
 * Encrypts and decrypts strings with AES under a key derived from the password through
 * Rfc2898DeriveBytes and a fresh random salt per call. The result is the text
 * "version|salt|ciphertext", where salt and ciphertext are Base64. Decrypt splits that text,
 * checks the version, and derives the same key and IV from the stored salt, so the same password
 * must be used on both sides.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public class CustomerKeysCrypter
    {
        private const string Version = "1";

        // Salt needs to be at least 8 chars
        public const int SaltLength = 16;

        public CustomerKeysCrypter(string password)
        {
            this.Password = password;
        }

        public string Password { get; }

        public string Encrypt(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The salt also becomes the AES IV in GetAes, so its length must stay 16 to match the
            // AES block size; 16 bytes encode to 24 Base64 characters.
            byte[] randomBytes = new byte[SaltLength];
            using (var randomNumberGenerator = RandomNumberGenerator.Create())
            {
                randomNumberGenerator.GetBytes(randomBytes);
            }
            var salt = Convert.ToBase64String(randomBytes);

            var bytes = Encoding.UTF8.GetBytes(data);

            using (var aes = GetAes(Password, randomBytes))
            using (var encryptor = aes.CreateEncryptor())
            {
                // With the provider's default CBC mode and PKCS7 padding, a 5-byte input becomes
                // one 16-byte block, which is 24 Base64 characters.
                var encryptedBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                var encodedPassword = Convert.ToBase64String(encryptedBytes);
                // Base64 never contains '|', so Decrypt's split always finds exactly three parts
                // in this output.
                return Version + "|" + salt + "|" + encodedPassword;
            }
        }

        public string Decrypt(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var parts = data.Split(new[] { '|' });
            if (parts.Length != 3)
            {
                throw new ArgumentException("Data has invalid format (expecting 3 parts delimited by '|')", nameof(data));
            }

            var version = parts[0];
            var salt = parts[1];
            var encodedPassword = parts[2];
            if (version != Version)
            {
                throw new ArgumentException($"Encoded password has an unknown version ({version})", nameof(data));
            }

            // Malformed Base64 in either part throws FormatException here.
            var saltBytes = Convert.FromBase64String(salt);
            var encodedBytes = Convert.FromBase64String(encodedPassword);

            using (var aes = GetAes(Password, saltBytes))
            using (var decryptor = aes.CreateDecryptor())
            {
                // A wrong password usually fails here with a padding CryptographicException rather
                // than returning text.
                var decodedBytes = decryptor.TransformFinalBlock(encodedBytes, 0, encodedBytes.Length);
                return Encoding.UTF8.GetString(decodedBytes);
            }
        }

        private Aes GetAes(string password, byte[] salt)
        {
            // A 32-byte key selects AES-256, and the IV is the salt bytes that were passed in.
            var key = new Rfc2898DeriveBytes(password, salt);
            return new AesCryptoServiceProvider
            {
                Key = key.GetBytes(32),
                IV = key.Salt
            };
        }
    }
}
