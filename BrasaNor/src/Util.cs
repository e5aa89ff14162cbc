using System;
using System.Text;
using System.Security.Cryptography;

namespace BrasaNor
{
    /// <summary>
    /// 一些帮助类
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// 计算 MD5 值
        /// </summary>
        /// <param name="src">字符串值</param>
        /// <returns>Base64 编码的 md5</returns>
        public static string ToMD5(string src)
        {
            // Returns Base64 of the 16-byte digest, always 24 characters, which fits the
            // 128-character MD5 columns.
            using(var md5 = MD5.Create())
            {
                // UTF-8 encoding makes the hash stable across machines for non-ASCII paths.
                var buf = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(src));
                var ret = Convert.ToBase64String(buf);
                return ret;
            }
        }
        /// <summary>
        /// 计算 SHA256 字符串
        /// </summary>
        /// <param name="src">原始字符串</param>
        /// <returns>摘要</returns>
        public static string ToSHA256(string src)
        {
            using(var hash = SHA256.Create())
            {
                // Same encoding and Base64 output as ToMD5; a 32-byte digest gives 44 characters.
                var buf = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(src));
                var ret = Convert.ToBase64String(buf);
                return ret;
            }
        }
        /// <summary>
        /// 计算 SHA512 字符串
        /// </summary>
        /// <param name="src">原始字符串</param>
        /// <returns>摘要</returns>
        public static string ToSHA512(string src)
        {
            using (var hash = SHA512.Create())
            {
                // A 64-byte digest gives 88 characters in Base64.
                var buf = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(src));
                var ret = Convert.ToBase64String(buf);
                return ret;
            }
        }

    }
}
