/*
 * Serializes an object to BSON with Json.NET and encrypts the bytes with AES in CBC mode with
 * PKCS7 padding, and DecodeFrom reverses both steps. The caller supplies the key and IV. A value
 * decodes only with the same key, IV and a compatible type T that EncodeTo was given.
 */
using System.IO;
using WCRegModule.Model;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;

namespace WCRegModule.Helpers
{
    internal static class AESHelper
    {
        private const CipherMode kAESMode = CipherMode.CBC;
        private const PaddingMode kAESPadding = PaddingMode.PKCS7;

        public static byte[] EncodeTo<T>(T obj, byte[] key, byte[] iv)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, obj);
                    byte[] result = ms.ToArray();
                    using (AesManaged aes = new AesManaged())
                    {
                        aes.Mode = kAESMode;
                        aes.Padding = kAESPadding;
                        aes.Key = key;
                        aes.IV = iv;
                        ICryptoTransform transform = aes.CreateEncryptor();
                        // PKCS7 always adds padding, so the ciphertext is the BSON length rounded
                        // up to the next multiple of 16: 30 bytes become 32, and exactly 32 become
                        // 48.
                        return transform.TransformFinalBlock(result, 0, result.Length);
                    }
                }
            }
        }

        public static T DecodeFrom<T>(byte[] encData, byte[] key, byte[] iv)
        {
            // Null or empty input returns default(T) without running AES, so an empty Bytes column
            // reads as null or zero.
            if (encData == null || !encData.Any()) return default(T);
            using (AesManaged aes = new AesManaged())
            {
                aes.Mode = kAESMode;
                aes.Padding = kAESPadding;
                aes.Key = key;
                aes.IV = iv;
                ICryptoTransform transform = aes.CreateDecryptor();
                if (transform == null) throw new InvalidOperationException("Failed to decoding...");
                // A wrong key or IV, or corrupted data, usually fails the padding check here and
                // throws CryptographicException.
                byte[] buffer = transform.TransformFinalBlock(encData, 0, encData.Length);
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    using (BsonReader reader = new BsonReader(ms))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        return serializer.Deserialize<T>(reader);
                    }
                }
            }
        }
    }
}
