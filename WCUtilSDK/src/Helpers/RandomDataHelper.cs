/*
 * Builds random lowercase-letter strings, digit strings and phone-number-shaped strings for sample
 * data. Every character comes from one shared Random per helper instance, read under a lock.
 */
using System;
using System.Text;

namespace WCUtilSDK.Helpers
{
    /// <summary>
    /// Random strings for sample data.
    /// </summary>
    public class RandomDataHelper
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";
        private readonly Random _random = new Random();

        /// <summary>A mobile number such as "0912-345-678".</summary>
        public string RandomPhoneNumber()
        {
            return "09" + RandomNumberString(2) + "-" + RandomNumberString(3) + "-" + RandomNumberString(3);
        }

        public string RandomString(int length)
        {
            return Random(Letters, length);
        }

        public string RandomNumberString(int length)
        {
            return Random(Digits, length);
        }

        /// <summary>
        /// Builds the string by drawing length indexes uniformly from chars. A length of zero gives
        /// an empty string; a negative length makes the StringBuilder constructor throw.
        /// </summary>
        private string Random(string chars, int length)
        {
            var sb = new StringBuilder(length);
            lock (_random)
            {
                for (int i = 0; i < length; i++)
                {
                    sb.Append(chars[_random.Next(chars.Length)]);
                }
            }
            return sb.ToString();
        }
    }
}
