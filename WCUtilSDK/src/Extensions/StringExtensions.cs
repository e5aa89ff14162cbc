namespace WCUtilSDK.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when the string holds a Chinese, Japanese or Korean character (ideographs, kana,
        /// bopomofo, hangul); such names are shown last name first.
        /// </summary>
        public static bool IsCJKString(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            foreach (char c in str)
            {
                if ((c >= '\u1100' && c <= '\u11FF') ||     // Hangul Jamo
                    (c >= '\u2E80' && c <= '\u2FDF') ||     // CJK radicals
                    (c >= '\u3040' && c <= '\u30FF') ||     // Hiragana, Katakana
                    (c >= '\u3100' && c <= '\u312F') ||     // Bopomofo
                    (c >= '\u3130' && c <= '\u318F') ||     // Hangul compatibility Jamo
                    (c >= '\u3400' && c <= '\u4DBF') ||     // CJK extension A
                    (c >= '\u4E00' && c <= '\u9FFF') ||     // CJK unified ideographs
                    (c >= '\uAC00' && c <= '\uD7AF') ||     // Hangul syllables
                    (c >= '\uF900' && c <= '\uFAFF') ||     // CJK compatibility ideographs
                    (c >= '\uFF66' && c <= '\uFF9F'))       // half-width Katakana
                {
                    return true;
                }
            }
            return false;
        }
    }
}
