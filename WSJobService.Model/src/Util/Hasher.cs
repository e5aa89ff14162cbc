/*
 * Fingerprints an object by serializing it to BSON with Json.NET and hashing those bytes with
 * SHA-256. The 32-byte digest is returned as a 44-character Base64 string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Bson;

namespace WSJobService.Util
{
    static class Hasher
    {
        public static string GetSHA<T>(T obj)
        {
            using (var sha256 = SHA256.Create())
            using (var ms = new System.IO.MemoryStream())
            using (var writer = new BsonWriter(ms))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, obj);

                var bytes = sha256.ComputeHash(ms.ToArray());
                return Convert.ToBase64String(bytes);
            }
        }
    }
}
