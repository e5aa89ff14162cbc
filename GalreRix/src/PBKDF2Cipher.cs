using System;
using System.Text;
using System.Security.Cryptography;

namespace GalreRix
{
    public class PBKDF2Cipher
    {
        /// <summary>
        /// 240 derived bytes encode to 320 Base64 characters; a 32-byte salt encodes to 44.
        /// </summary>
        static int _keyLength = 240;
        static int _saltsLength = 32;
        static int _iteration = 150;

        /// <summary>
        /// Computes PBKDF2 with a plaintext.
        /// </summary>
        /// <param name="plainText">The string to be computed with PBKDF2.</param>
        /// <returns>Returned a PBKDF2-computed string in which includes salts and computed result data.</returns>
        public static string EncryptPlainText(string plainText)
        {
            // Null or empty input returns null, not a hash.
            if (string.IsNullOrEmpty(plainText))
                return null;

            // random number
            var salts = new byte[_saltsLength];
            var rng = RandomNumberGenerator.Create();
            rng.GetBytes(salts);

            // encryption PBKDF2
            var encrypter = new Rfc2898DeriveBytes(plainText, salts, _iteration);
            // Stored form is "salt;key" in Base64; IsTextEqual splits on ';', which Base64 never
            // contains.
            var encryptedString = Convert.ToBase64String(salts) + ";" + Convert.ToBase64String(encrypter.GetBytes(_keyLength));
            encrypter.Reset();

            return encryptedString;
        }

        /// <summary>
        /// Determine if the given plain text and encrypted text are the same or not.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <param name="encryptedText">The encrypted text.</param>
        /// <returns></returns>
        public static bool IsTextEqual(string plainText, string encryptedText)
        {
            if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(encryptedText))
                return false;

            // split salt and encrypted data
            var splitStrings = encryptedText.Split(';');
            // Anything other than exactly one ';' is rejected.
            if (splitStrings == null || splitStrings.Length != 2)
                return false;
            // Invalid Base64 in the salt part throws FormatException instead of returning false.
            var salt = Convert.FromBase64String(splitStrings[0]);

            // check
            var encrypter = new Rfc2898DeriveBytes(plainText, salt, _iteration);
            var encryptedString = Convert.ToBase64String(encrypter.GetBytes(_keyLength));

            return encryptedString.Equals(splitStrings[1]);
        }
    }
}
