using System.Security.Cryptography;
using System.Text;
using DorsaNo.Models;
using GalreRix;

namespace DorsaNo.Helpers
{
    /// <summary>
    /// A client sends its API key encrypted with AES-256 (CBC, PKCS7) under the key shared with the
    /// client apps; the IV is the MD5 of the client time text it sends beside it, so the cipher
    /// text holds for that time only.
    /// </summary>
    internal static class WSAESCipher
    {
        internal const string Key = "CLIENT_API_KEY_PLACEHOLDER";

        private static readonly AES256Cipher _aes = new AES256Cipher();

        public static string DecryptAPIKey(string apiKey, WSDateTime clientTimeUTC)
        {
            return _aes.DecodeFromBase64String(apiKey, Key, GetIV(clientTimeUTC));
        }

        internal static byte[] GetIV(WSDateTime clientTimeUTC)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(clientTimeUTC.Value));
            }
        }
    }
}
