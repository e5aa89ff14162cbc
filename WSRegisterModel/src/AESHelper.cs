using GalreRix;
using Newtonsoft.Json;

namespace WSRegisterModel
{
    /// <summary>
    /// Encodes registration models as AES-encrypted JSON (Base64) and hashes them, with the
    /// shared registration key of GalreRix.AESJson.
    /// </summary>
    public static class AESHelper
    {
        private static readonly AESJson _aesJson = new AESJson();

        public static string EncodeTo<T>(T obj)
        {
            return _aesJson.EncodeTo(obj);
        }

        public static T DecodeFrom<T>(string secret)
        {
            return _aesJson.DecodeFrom<T>(secret);
        }

        /// <summary>
        /// SHA-256 of the model's JSON text.
        /// </summary>
        public static string GetSHA<T>(T obj)
        {
            return new HashMaker(HashMaker.HashMethod.SHA256).HashFromString(JsonConvert.SerializeObject(obj));
        }
    }
}
