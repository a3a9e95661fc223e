/*
 * Turns the ConnectionString app setting back into plain text. The setting holds Base64 of AES-CBC
 * ciphertext with PKCS7 padding, and the key and IV held in this class decrypt it.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Cryptographys
{
    class Cryptography
    {
        // The key and IV that the connection string in App.config is encrypted with.
        static readonly byte[] Key = Convert.FromHexString("165b32fdd43cd4f7531a272ed1ce08c2421fd3a5f1658b40c0d5eb8f9918d58c");
        static readonly byte[] IV = Convert.FromHexString("79fd527b3a4502f0720ce5050d05344b");

        public static string GetDecryptedConnectionString()
        {
            // A missing ConnectionString setting reaches Convert.FromBase64String as null, which
            // throws ArgumentNullException before any decryption starts.
            byte[] encrypted = Convert.FromBase64String(ConfigurationManager.AppSettings["ConnectionString"]);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(encrypted, IV, PaddingMode.PKCS7));
            }
        }
    }
}
