/*
 * Turns an object into an encrypted Base64 string and back. It JSON-serializes the object and
 * passes the text through AES256Cipher with the class-wide key and IV. Neither direction throws:
 * failures come back as null or default(T), which callers treat as no saved value.
 */
using System.Security.Cryptography;

namespace TTDbConfiger
{
    internal static class SecretUtil
    {
        private const string Key = "<KEY_PLACEHOLDER>";
        private static readonly byte[] IV = new byte[16];

        private static readonly AES256Cipher
        _aes = new AES256Cipher();

        public static string EncodeTo<T>(T obj)
        {
            try
            {
                string serial = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
                var retval = _aes.EncodeToBase64String(serial, SecretUtil.Key, SecretUtil.IV);
                return retval;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Empty input, an empty decryption result, or any exception during decryption or parsing
        /// all return default(T), which is null for class types.
        /// </summary>
        public static T DecodeFrom<T>(string secret)
        {
            if (string.IsNullOrEmpty(secret))
            {
                return default(T);
            }

            try
            {
                var decrypted = _aes.DecodeFromBase64String(secret, SecretUtil.Key, SecretUtil.IV);
                if (string.IsNullOrEmpty(decrypted))
                {
                    return default(T);
                }
                var retval = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(decrypted);
                return retval;
            }
            catch
            {
                return default(T);
            }
        }

    }
}
