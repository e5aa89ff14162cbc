using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace GalreRix
{
    /// <summary>
    /// An simple utility class of using AES 256 CBC encryption.
    /// </summary>
    public class AES256Cipher
    {
        /// <summary>
        /// Gets/Sets the cipher mode of the AES.
        /// </summary>
        public CipherMode Mode { get; set; }

        /// <summary>
        /// Gets/Sets the padding mode of the AES.
        /// </summary>
        public PaddingMode PaddingMode { get; set; }

        private readonly byte[] DefaultIV = new byte[16];

        private RandomNumberGenerator _rander = RandomNumberGenerator.Create();

        byte[] GetKeyBytes(string key)
        {
            var finalKeyString = new List<byte>();
            var stringBytes = Encoding.ASCII.GetBytes(key);

            // AES256 needs a key which must be 256 bits, which are 32 Bytes.
            var AESBytes = 32;

            stringBytes.ToList().ForEach(b => finalKeyString.Add(b));

            if (stringBytes.Length < AESBytes)
            {
                for (int i = stringBytes.Length; i < AESBytes; i++)
                {
                    finalKeyString.Add((byte)0);
                }
            }

            return finalKeyString.Take(AESBytes).ToArray();
        }

        /// <summary>
        /// Init an instance of cipher. 
        /// Note:
        /// 1. Cipher mode: CBC.
        /// 2. Padding mode: PKCS7.
        /// </summary>
        public AES256Cipher() : this(CipherMode.CBC, PaddingMode.PKCS7) { }

        /// <summary>
        /// Init an istance of cipher.
        /// </summary>
        /// <param name="mode">The cipher mode of the AES.</param>
        /// <param name="paddingMode">The padding mode of the AES.</param>
        public AES256Cipher(CipherMode mode, PaddingMode paddingMode)
        {
            this.Mode = mode;
            this.PaddingMode = paddingMode;
        }

        /// <summary>
        /// Generates random bytes, which is used as IV.
        /// </summary>
        /// <returns>Returns a byte array holding the random bytes.</returns>
        public byte[] GenerateIV()
        {
            byte[] iv = new byte[16];
            _rander.GetBytes(iv);
            return iv;
        }

        /// <summary>
        /// Decode the given bytes with the provided key and IV.
        /// </summary>
        /// <param name="cipherBytes">A byte array to be decoded.</param>
        /// <param name="key">A key used to decode the bytes.</param>
        /// <param name="iv">
        /// An Initialization vector (IV) to use for the algorithm, or null to use the default IV.
        /// </param>
        /// <returns></returns>
        public byte[] DecodeFrom(byte[] cipherBytes, string key, byte[] iv)
        {
            if (cipherBytes == null)
                return null;
            else if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            using (AesManaged aes = new AesManaged())
            {
                aes.Mode = this.Mode;
                aes.Padding = this.PaddingMode;

                // AES requires an 256-length key
                aes.Key = GetKeyBytes(key);

                // Set IV from given args or from default value if given IV is null.
                aes.IV = iv ?? this.DefaultIV;

                var decryptor = aes.CreateDecryptor();

                if (decryptor == null)
                    throw new InvalidOperationException("Failed to get AES decryptor.");

                if (cipherBytes == null || cipherBytes.Count() == 0)
                    throw new InvalidOperationException("cipherBytes is null or empty.");

                using (MemoryStream memstream = new MemoryStream(cipherBytes))
                using (CryptoStream cstream = new CryptoStream(memstream, decryptor, CryptoStreamMode.Read))
                {
                    if (cstream == null)
                        throw new InvalidOperationException("Failed to decrypt.");

                    using (var decryptedStream = new MemoryStream())
                    {
                        cstream.CopyTo(decryptedStream);
                        return decryptedStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the given bytes with the provided key and IV.
        /// </summary>
        /// <param name="origBytes">A byte array to be encoded.</param>
        /// <param name="key">A key used to encode the bytes.</param>
        /// <param name="iv">
        /// An Initialization vector (IV) to use for the algorithm, or null to use the default IV.
        /// </param>
        /// <returns>Returns a encoded byte array.</returns>
        public byte[] EncodeTo(byte[] origBytes, string key, byte[] iv)
        {
            if (origBytes == null)
                return null;
            else if (string.IsNullOrEmpty(key))
                throw new ArgumentException("key");

            using (AesManaged aes = new AesManaged())
            {
                aes.Mode = this.Mode;
                aes.Padding = this.PaddingMode;

                // AES requires an 256-length key
                aes.Key = GetKeyBytes(key);

                // Set IV from given args or from default value if given IV is null.
                aes.IV = iv ?? this.DefaultIV;

                var encryptor = aes.CreateEncryptor();
                using (var encryptedStream = new MemoryStream())
                {
                    using (var cstream = new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write))
                    {
                        cstream.Write(origBytes, 0, origBytes.Length);
                    }
                    return encryptedStream.ToArray();
                }
            };
        }

        /// <summary>
        /// Encodes with plain text and key, and returns a Base64 string.
        /// </summary>
        /// <param name="plainText">A plain text to be encoded.</param>
        /// <param name="key">A key to encode the plain text.</param>
        /// <param name="iv">
        /// An Initialization vector (IV) to use for the algorithm, or null to use the default IV.
        /// </param>
        /// <returns>Returns the encoded Base64 string.</returns>
        public string EncodeToBase64String(string plainText, string key, byte[] iv)
        {
            if (string.IsNullOrEmpty(plainText))
                return "";
            else if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            string encryptedBase64String = "";
            using (AesManaged aes = new AesManaged())
            {
                aes.Mode = this.Mode;
                aes.Padding = this.PaddingMode;

                // AES requires an 256-length key
                aes.Key = GetKeyBytes(key);

                // Set IV from given args or from default value if given IV is null.
                aes.IV = iv ?? this.DefaultIV;

                var encrytor = aes.CreateEncryptor();
                using (MemoryStream outputMemoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoOutput = new CryptoStream(outputMemoryStream, encrytor, CryptoStreamMode.Write))
                    using (StreamWriter sw = new StreamWriter(cryptoOutput))
                    {
                        sw.Write(plainText);
                    }
                    encryptedBase64String = Convert.ToBase64String(outputMemoryStream.ToArray());
                }
                aes.Clear();
            }
            return encryptedBase64String;
        }

        /// <summary>
        /// Decodes the given base64 string
        /// </summary>
        /// <param name="base64String">A base64 string to be decoded.</param>
        /// <param name="key">The key used to decyrpt.</param>
        /// <param name="iv">
        /// An Initialization vector (IV) to use for the algorithm, or null to use the default IV.
        /// </param>
        /// <returns>Returns the decoded plain string.</returns>
        public string DecodeFromBase64String(string base64String, string key, byte[] iv)
        {
            if (string.IsNullOrEmpty(base64String))
                return "";
            else if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            string decryptedString = "";
            using (AesManaged aes = new AesManaged())
            {
                aes.Mode = this.Mode;
                aes.Padding = this.PaddingMode;

                // AES requires an 256-length key
                aes.Key = GetKeyBytes(key);

                // Set IV from given args or from default value if given IV is null.
                aes.IV = iv ?? this.DefaultIV;

                var decryptor = aes.CreateDecryptor();
                if (decryptor == null)
                    throw new InvalidOperationException("Failed to get AES decryptor.");

                var cipherbytes = System.Convert.FromBase64String(base64String);
                if (cipherbytes == null || cipherbytes.Count() == 0)
                    throw new InvalidOperationException("Failed to turn base64String into bytes.");

                using (MemoryStream memstream = new MemoryStream(cipherbytes))
                using (CryptoStream cstream = new CryptoStream(memstream, decryptor, CryptoStreamMode.Read))
                {
                    if (cstream == null)
                        throw new InvalidOperationException("Failed to decrypt.");
                    using (StreamReader reader = new StreamReader(cstream))
                    {
                        if (reader == null)
                            throw new InvalidOperationException("Failed to decrypt");
                        else
                            decryptedString = reader.ReadToEnd();
                    }
                }
                aes.Clear();
            }
            return decryptedString;
        }
    }
}
