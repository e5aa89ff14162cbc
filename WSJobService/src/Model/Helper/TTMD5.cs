/*
 * Produces a Base64 MD5 digest, either of raw bytes or of any value after Json.NET writes it as
 * BSON. Two values that serialize to the same bytes therefore get the same digest.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Bson;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace WSJobService.Model.Helper
{
    internal static class TTMD5
    {
        internal static string CalculateMD5<T>(T val)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serial = new JsonSerializer();
                    serial.Serialize(writer, val);

                    byte[] bytes = ms.ToArray();
                    string md5 = CalculateMD5(bytes);

                    return md5;
                }
            }
        }

        internal static string CalculateMD5(byte[] bytes)
        {
            // Null or empty input gives an empty string, not the digest of zero bytes.
            if (bytes == null || !bytes.Any())
            {
                return string.Empty;
            }

            using (MD5 md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(bytes);

                // The 16-byte hash becomes a 24-character Base64 string, ending in "==".
                string base64 = Convert.ToBase64String(hash);
                return base64;
            }
        }
    }
}
