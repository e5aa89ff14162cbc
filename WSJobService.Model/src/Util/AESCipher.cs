/*
 * Turns objects into encrypted bytes and back again. EncodeTo serializes to BSON with Json.NET and
 * then encrypts with AES in CBC mode with PKCS7 padding; DecodeFrom decrypts and deserializes into
 * the requested type. The overloads that take a key and IV use the caller's values, and the
 * single-argument overloads use kKey and kIV. Both directions must use the same key, IV and type,
 * because the output records none of them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace WSJobService.Util
{
    static class AESCipher
    {
        #region private definition

        /// <summary>
        /// A 32-byte array, so AES runs with a 256-bit key; the encoder and the decoder must share
        /// it.
        /// </summary>
        public static readonly byte[] kKey = new byte[] {  0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
            0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00 };

        /// <summary>
        /// 16 bytes, the AES block size, which CBC requires of an IV.
        /// </summary>
        public static readonly byte[] kIV = new byte[] { 0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00 };

        private const CipherMode kAESMode = CipherMode.CBC;
        private const PaddingMode kAESPadding = PaddingMode.PKCS7;
        #endregion

        #region public convert
        public static byte[] EncodeTo<T>(T obj, byte[] key, byte[] iv)
        {
            using (var ms = new System.IO.MemoryStream())
            using (var writer = new BsonWriter(ms))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, obj);
                var rawData = ms.ToArray();

                using (var cipher = new AesManaged())
                {
                    cipher.Mode = AESCipher.kAESMode;
                    cipher.Padding = AESCipher.kAESPadding;
                    cipher.Key = key;
                    cipher.IV = iv;

                    var encodingDataTransform = cipher.CreateEncryptor();
                    // PKCS7 always adds padding, so the output is the next multiple of 16 above
                    // the input length: 20 BSON bytes become 32, and exactly 32 become 48.
                    var encodedData = encodingDataTransform.TransformFinalBlock(rawData, 0, rawData.Length);
                    return encodedData;
                }
            }
        }
        public static T DecodeFrom<T>(byte[] encData, byte[] key, byte[] iv)
        {
            // Null or empty input returns default(T), which is null for the task classes, before
            // any cipher is built.
            if (encData == null || encData.Any() == false)
                return default(T);

            using (var cipher = new AesManaged())
            {
                cipher.Mode = AESCipher.kAESMode;
                cipher.Padding = AESCipher.kAESPadding;
                cipher.Key = key;
                cipher.IV = iv;

                var decodingTransform = cipher.CreateDecryptor();
                if (decodingTransform == null)
                    throw new InvalidOperationException("Failed to decoding ...");

                // A mismatched key or IV, or truncated data, normally fails the padding check here
                // with CryptographicException instead of returning unreadable output.
                var rawData = decodingTransform.TransformFinalBlock(encData, 0, encData.Length);
                using (var fromMs = new MemoryStream(rawData))
                using (var fromBson = new BsonReader(fromMs))
                {
                    var serializer = new JsonSerializer();
                    return serializer.Deserialize<T>(fromBson);
                }
            }
        }
        #endregion

        #region public convert using default key/iv

        public static byte[] EncodeTo<T>(T obj)
        {
            return AESCipher.EncodeTo(obj,
                                      AESCipher.kKey,
                                      AESCipher.kIV);
        }

        public static T DecodeFrom<T>(byte[] encData)
        {
            return AESCipher.DecodeFrom<T>(encData,
                                             AESCipher.kKey,
                                             AESCipher.kIV);
        }

        #endregion

    }
}
