using System;
using System.IO;
using System.Linq;

using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;

namespace GalreRix
{
    /// <summary>
    /// A class for converting objects to strings or byte array by using “BSON” format.
    /// </summary>
    public class BsonConverter
    {
        /// <summary>
        /// Converts the given object to a byte array by using “BSON” format.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        /// <param name="obj">The object to be converted.</param>
        /// <returns>A byte array.</returns>
        public static byte[] ToBytes<T>(T obj)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BsonWriter(stream))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Serialize(writer, obj);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Convert the given byte array to an object with the specified type by using “BSON” format.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        /// <param name="bytes">The bytes to be deserialized.</param>
        /// <returns>An object deserialized from the given byte array.</returns>
        public static T FromBytes<T>(byte[] bytes)
        {
            // Null or empty input returns default(T) without touching the reader.
            if (bytes == null || !bytes.Any())
                return default(T);
            using (var stream = new MemoryStream(bytes))
            using (var reader = new BsonReader(stream))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                // BSON stores a root array as a document, so the reader must be told to read it as
                // an array whenever T resolves to an array contract; otherwise collection types
                // fail to deserialize.
                reader.ReadRootValueAsArray = serializer.ContractResolver.ResolveContract(typeof(T)) is JsonArrayContract;
                return serializer.Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// Base64 of the BSON bytes, reversed by FromString.
        /// </summary>
        public static string ToString<T>(T obj)
        {
            var bytes = ToBytes(obj);
            return Convert.ToBase64String(bytes);
        }

        public static T FromString<T>(string str)
        {
            // Null or empty text returns default(T); malformed Base64 throws FormatException from
            // Convert.FromBase64String.
            if (string.IsNullOrEmpty(str))
                return default(T);

            var bytes = Convert.FromBase64String(str);
            return FromBytes<T>(bytes);
        }
    }
}
