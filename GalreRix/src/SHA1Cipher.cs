/*
 * Computes SHA-1 digests of strings or byte arrays as Base64, returning an empty string for null
 * or empty input.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GalreRix
{
    public class SHA1Cipher
    {
        public static string HashString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return "";

            var algo = new SHA1Managed();
            // Hashes UTF-16 little-endian bytes, so results differ from a UTF-8 hash of the same
            // text.
            var bytes = Encoding.Unicode.GetBytes(input);

            return System.Convert.ToBase64String(algo.ComputeHash(bytes));
        }

        public static string HashString(byte[] input)
        {
            if (input == null || !input.Any())
                return "";

            var algo = new SHA1Managed();
            return System.Convert.ToBase64String(algo.ComputeHash(input));
        }
    }
}
