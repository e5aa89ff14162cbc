/*
 * Encrypts strings with AES into Base64 text and decrypts them back, using the cipher mode and
 * padding set at construction (CBC and PKCS7 by default). Both directions build a 32-byte key from
 * the key string through GetKeyBytes. Both use the caller's IV, or a shared fallback array when
 * the IV is null. A string therefore decodes only with the same key, IV, mode and padding used to
 * encode it. GenerateIV supplies random IVs from one generator held by the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TTDbConfiger
{
    class AES256Cipher
    {
        /// <summary>
        /// Fallback IV for both directions when the caller passes null; its 16 bytes match the AES
        /// block size.
        /// </summary>
        private readonly byte[] DefaultIV = new byte[16];
        private readonly RandomNumberGenerator _rander = RandomNumberGenerator.Create();
        public CipherMode Mode { get; set; }
        public PaddingMode PaddingMode { get; set; }
        /// <summary>
        /// AES256の初期化ベクトルを生成
        /// </summary>
        /// <returns>初期化ベクトル</returns>
        public byte[] GenerateIV()
        {
            // Sixteen bytes is the AES block size that Algo.IV expects; the caller must keep this
            // IV to decode later.
            byte[] ret = new byte[16];
            _rander.GetBytes(ret);

            return ret;
        }
        /// <summary>
        /// ASEキーを生成
        /// </summary>
        /// <param name="key">キー文字列</param>
        /// <returns>AESキー</returns>
        private byte[] GetKeyBytes(string key)
        {
            List<byte> ret = new List<byte>();
            // Encoding.ASCII turns each non-ASCII character into '?', so different key strings can
            // produce the same key bytes.
            var bytes = Encoding.ASCII.GetBytes(key);
            int Keysize = 32;
            bytes.ToList().ForEach(e=>ret.Add(e));
            if (bytes.Length < Keysize)
            {
                // Short keys are padded with zero bytes; for example "abc" gives 3 bytes plus 29
                // zeros, 32 in all, while a 40-character key keeps only its first 32 bytes.
                for (int i = bytes.Length; i < Keysize; i++)
                {
                    ret.Add((byte)0x00);
                }
            }
            // 32桁を選択する
            var RET = ret.Take(Keysize).ToArray();
            return RET;
        }
        public AES256Cipher()
            : this(CipherMode.CBC, PaddingMode.PKCS7)
        {
        }
        public AES256Cipher(CipherMode mode, PaddingMode paddingMode)
        {
            this.Mode = mode;
            this.PaddingMode = paddingMode;
        }
        /// <summary>
        /// BASE64文字列にエンコードする
        /// </summary>
        public string EncodeToBase64String(string plainText, string key, byte[] iv)
        {
            // Empty or null input returns an empty string before the key is checked, so a missing
            // key is not reported in that case.
            if (string.IsNullOrEmpty(plainText))
            {
                return "";
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            string retString = "";
            using (var Algo = new AesManaged())
            {
                // Mode and padding must equal those used by DecodeFromBase64String, or decoding
                // fails or yields wrong text.
                Algo.Mode = this.Mode;
                Algo.Padding = this.PaddingMode;
                // AESキー設定
                Algo.Key = this.GetKeyBytes(key);
                //  初期化ベクトル
                Algo.IV = iv != null ? iv : DefaultIV;
                var Encryptor = Algo.CreateEncryptor();
                using (var MS = new MemoryStream())
                {
                    // Disposal order matters: closing the writer flushes the text into the
                    // CryptoStream, and closing the CryptoStream writes the final padded block, so
                    // MS is read only after both blocks end. For example, "abc" is 3 UTF-8 bytes,
                    // padded by PKCS7 to one 16-byte block, which gives 24 Base64 characters.
                    using (CryptoStream crStream = new CryptoStream(MS, Encryptor, CryptoStreamMode.Write))
                    {
                        using (var SW = new StreamWriter(crStream))
                        {
                            // 平文の書き込み
                            SW.Write(plainText);
                        }
                    }
                    // ストリームで取れないので直接変換しています
                    byte[] ba = MS.ToArray();
                    // Base64文字列に変換する
                    retString = System.Convert.ToBase64String(ba);

                }
                Algo.Clear();
            }
            return retString;
        }

        /// <summary>
        /// BASE64文字列にエンコードを解除する
        /// </summary>
        public string DecodeFromBase64String(string base64String, string key, byte[] iv)
        {
            // Empty input returns empty before the key check, as in EncodeToBase64String.
            if (string.IsNullOrEmpty(base64String))
            {
                return "";
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            string retString = "";
            using (var Algo = new AesManaged())
            {
                Algo.Mode = this.Mode;
                Algo.Padding = this.PaddingMode;
                // キー取得
                Algo.Key = this.GetKeyBytes(key);
                //  初期化ベクトル
                Algo.IV = iv != null ? iv : DefaultIV;
                var Decryptor = Algo.CreateDecryptor();
                if (Decryptor == null)
                {
                    throw new InvalidOperationException("Failed to get AES decryptor.");
                }
                // 文字列 -> バイト配列
                var buf = System.Convert.FromBase64String(base64String);
                // Malformed Base64 throws FormatException on the line above; this guard catches
                // whitespace-only input, which decodes to zero bytes.
                if (buf == null || buf.Count() == 0)
                {
                    throw new InvalidOperationException("Failed to turn base64String into bytes.");
                }

                using (var MS = new MemoryStream(buf))
                {
                    // Bytes are decrypted and the padding removed as the reader pulls them; with
                    // PKCS7, a mismatched key or IV typically fails with a CryptographicException
                    // during ReadToEnd.
                    using (CryptoStream crStream = new CryptoStream(MS, Decryptor, CryptoStreamMode.Read))
                    {
                        if (crStream == null)
                        {
                            throw new InvalidOperationException("Failed to decrypt.");
                        }

                        using (var SR = new StreamReader(crStream))
                        {
                            if (SR == null)
                            {
                                throw new InvalidOperationException("Failed to decrypt");
                            }
                            // StreamReader decodes as UTF-8 by default, which matches the
                            // StreamWriter default used when encoding.
                            retString = SR.ReadToEnd();
                        }
                    }
                }
                Algo.Clear();
            }
            return retString;
        }
    }
}
