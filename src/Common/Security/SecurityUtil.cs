using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Security
{
    /// <summary>
    /// Protects data with the local machine's data protection keys.
    /// </summary>
    public static class SecurityUtil
    {
        /// <summary>
        /// Protects the text for this machine; returns the protected data in Base64.
        /// </summary>
        public static string LocalProtect(string input)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(input), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Unprotects Base64 data protected for this machine; with alternative, data protected for
        /// the current user is accepted too.
        /// </summary>
        public static string LocalUnprotect(string base64, bool alternative)
        {
            byte[] data = Convert.FromBase64String(base64);
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine));
            }
            catch (CryptographicException) when (alternative)
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
            }
        }

        /// <summary>
        /// Writes the protected form of the input stream, from its position, to the output.
        /// </summary>
        public static void Encrypt(Stream input, Stream output)
        {
            byte[] protectedData = ProtectedData.Protect(ReadAll(input), null, DataProtectionScope.LocalMachine);
            output.Write(protectedData, 0, protectedData.Length);
        }

        /// <summary>
        /// Writes the unprotected form of the input stream, from its position, to the output.
        /// </summary>
        public static void Decrypt(Stream input, Stream output)
        {
            byte[] data = ProtectedData.Unprotect(ReadAll(input), null, DataProtectionScope.LocalMachine);
            output.Write(data, 0, data.Length);
        }

        private static byte[] ReadAll(Stream input)
        {
            using (var buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
