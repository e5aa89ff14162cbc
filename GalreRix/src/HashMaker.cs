using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace GalreRix
{
    public class HashMaker
    {
        HashAlgorithm _algo;

        /// <summary>
        /// Gets/Sets hash method.
        /// </summary>
        public HashMethod Method { get; private set; }

        /// <summary>
        /// Create a HashMaker with SHA256.
        /// </summary>
        public HashMaker() : this(HashMethod.SHA256) { }

        /// <summary>
        /// Create a HashMaker with specified method.
        /// </summary>
        /// <param name="method">The method to be initialized with.</param>
        public HashMaker(HashMethod method)
        {
            Method = method;
            _algo = GetAlgorithm(method);
        }

        /// <summary>
        /// Compute hash of a string.
        /// </summary>
        /// <param name="input">A string to be hashed.</param>
        /// <returns>Returns the base64 format of the hashed bytes.</returns>
        public string HashFromString(string input)
        {
            // Null, empty or whitespace-only input returns an empty string rather than a hash.
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;
            var bytes = _algo.ComputeHash(Encoding.UTF8.GetBytes(input));
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Computes MD5 hash value of a string.
        /// </summary>
        /// <param name="input">A string to be hashed.</param>
        /// <returns>Returns the base64 format of the hashed bytes.</returns>
        public static string MD5(string input)
        {
            HashMaker maker = new HashMaker(HashMethod.MD5);
            return maker.HashFromString(input);
        }

        /// <summary>
        /// Computes hash of byte array.
        /// </summary>
        /// <param name="bytes">The byte array to be computed.</param>
        /// <returns>Returns the base64 format of the hashed bytes.</returns>
        public string HashFromBytes(byte[] bytes)
        {
            // Unlike HashFromString, whitespace bytes are hashed; only null or empty arrays return
            // empty.
            if (bytes == null || bytes.Length == 0)
                return string.Empty;

            var hashedBytes = _algo.ComputeHash(bytes);
            return Convert.ToBase64String(hashedBytes);
        }

        /// <summary>
        /// Computes hash of a Stream.
        /// </summary>
        /// <param name="stream">The Stream to be computed.</param>
        /// <returns>Returns the base64 format of the hashed bytes.</returns>
        public string HashFromStream(Stream stream)
        {
            if (stream == null)
                return string.Empty;

            // Reads from the stream's current position to its end and leaves it there.
            var bytes = _algo.ComputeHash(stream);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Computes an int type hash value of a string.
        /// </summary>
        /// <param name="input">A string to be hashed.</param>
        /// <returns>Returns ab int hased value.</returns>
        public int HashInt(string input)
        {
            // Whitespace-only input returns 0, which a real hash can also produce.
            if (string.IsNullOrWhiteSpace(input))
                return 0;
            var bytes = _algo.ComputeHash(Encoding.UTF8.GetBytes(input));
            int hashInt = 0;
            foreach (var b in bytes)
            {
                // Doubles the running value and adds the byte, i.e. hashInt = hashInt * 2 + b.
                // Example: bytes 1, 2 give 0 * 2 + 1 = 1, then 1 * 2 + 2 = 4. In the default
                // unchecked context the sum wraps on overflow.
                hashInt += hashInt + (int)b;
            }
            return hashInt;
        }

        HashAlgorithm GetAlgorithm(HashMethod method)
        {
            switch (method)
            {
                case HashMethod.MD5:
                    return System.Security.Cryptography.MD5.Create();
                case HashMethod.SHA256:
                    return SHA256.Create();
                case HashMethod.SHA512:
                    return SHA512.Create();
                case HashMethod.xxHash_64:
                    // Adapts XXH64 to HashAlgorithm so the same ComputeHash calls apply.
                    return new K4os.Hash.xxHash.XXH64().AsHashAlgorithm();
                default:
                    // Reached only by values outside HashMethod, such as a cast integer.
                    throw new ArgumentException("Invalid method. It is out of bound.");
            }
        }

        /// <summary>
        /// Methods to instantiate an hash algorithm.
        /// </summary>
        public enum HashMethod
        {
            /// <summary>
            /// Values follow declaration order (MD5 = 0 through xxHash_64 = 3); reordering changes
            /// the integer each name maps to.
            /// </summary>
            MD5,
            SHA256,
            SHA512,
            xxHash_64
        }
    }
}
