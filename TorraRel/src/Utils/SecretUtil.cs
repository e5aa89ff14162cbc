using GalreRix;

namespace TorraRel.Utils
{
    /// <summary>
    /// Settings as JSON, encrypted with AES-256 under a fixed key and an all-zero IV; any failure
    /// gives null or default(T), which the callers treat as "use defaults".
    /// </summary>
    internal static class SecretUtil
    {
        private const string Key = "<KEY_PLACEHOLDER>";
        private static readonly byte[] IV = new byte[16];

        private static readonly AES256Cipher _aes = new AES256Cipher();

        public static string EncodeTo<T>(T obj)
        {
            try
            {
                return _aes.EncodeToBase64String(Newtonsoft.Json.JsonConvert.SerializeObject(obj), Key, IV);
            }
            catch
            {
                return null;
            }
        }

        public static T DecodeFrom<T>(string secret)
        {
            if (string.IsNullOrEmpty(secret))
            {
                return default(T);
            }
            try
            {
                var decrypted = _aes.DecodeFromBase64String(secret, Key, IV);
                return string.IsNullOrEmpty(decrypted) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(decrypted);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
