/*
 * Turns objects into JSON, encrypts the text with AES-256 in CBC mode with PKCS7 padding, and
 * returns Base64; decoding reverses that path, using the instance's Key and IV.
 */
using System.Security.Cryptography;


using Newtonsoft.Json;

namespace GalreRix
{
    public class AESJson
    {
        public const string DefaultKey = "REPLACE_WITH_DEFAULT_KEY";

        public static readonly byte[] DefaultIV = new byte[]
        {
            202, 221, 245, 6, 100, 78, 28, 20, 199, 23, 131, 238, 35, 244, 100, 53
        };

        /// <summary>
        /// Shared by every instance; Key and IV are passed on each call, so only the mode settings
        /// live here.
        /// </summary>
        private static AES256Cipher _aes = new AES256Cipher();

        public string Key { get; set; }
        public byte[] IV { get; set; }

        public string EncodeTo<T>(T obj)
        {
            var str = JsonConvert.SerializeObject(obj);
            return _aes.EncodeToBase64String(str, Key, IV);
        }

        public T DecodeFrom<T>(string secret)
        {
            var str = _aes.DecodeFromBase64String(secret, Key, IV);
            return JsonConvert.DeserializeObject<T>(str);
        }

        public AESJson()
        {
            Key = DefaultKey;
            IV = DefaultIV;
        }

        public AESJson(string key, byte[] iv)
        {
            Key = key ?? DefaultKey;
            IV = iv ?? DefaultIV;
        }
    }
}
