using System;
using System.Globalization;
using System.Text;

namespace WCCoreIndex
{
    /// <summary>
    /// Index keys from the first character of a name: a Latin letter is its upper-case letter in
    /// every scheme; a Chinese character gives its pinyin initial (from the GB2312 level-1 table,
    /// which is ordered by pinyin), kana give the row of the Japanese syllabary and Hangul gives its
    /// initial consonant. Any other first character gives "#"; an empty name gives empty keys.
    /// Stroke counts and Zhuyin of Chinese characters, and readings of kanji, need dictionary
    /// data that is not part of this library: those keys are "#" (a Bopomofo character gives itself).
    /// </summary>
    public static class IndexHelper
    {
        public const string Other = "#";

        // First GB2312 code of each pinyin initial in the level-1 block (0xB0A1..0xD7F9).
        private static readonly int[] PinyinCodes = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string PinyinLetters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        // Initial consonants of Hangul syllables as compatibility jamo.
        private const string HangulInitials = "\u3131\u3132\u3134\u3137\u3138\u3139\u3141\u3142\u3143\u3145\u3146\u3147\u3148\u3149\u314A\u314B\u314C\u314D\u314E";

        // Last hiragana of each row of the syllabary, and the row's head.
        private static readonly char[] KanaRowEnds = { '\u304A', '\u3054', '\u305E', '\u3069', '\u306E', '\u307D', '\u3082', '\u3088', '\u308D', '\u3093', '\u3094', '\u3096' };
        private const string KanaRowHeads = "\u3042\u304B\u3055\u305F\u306A\u306F\u307E\u3084\u3089\u308F\u3042\u304B";

        private static Encoding _gb2312;

        public static WWIndex MakeIndex(string input)
        {
            var index = new WWIndex
            {
                English = string.Empty,
                Stroke = string.Empty,
                Zuyin = string.Empty,
                Hanpin = string.Empty,
                Hiragana = string.Empty,
                HangulJamo = string.Empty,
            };

            string text = input == null ? string.Empty : input.Trim();
            if (text.Length == 0)
                return index;

            char c = text[0];
            string latin = LatinLetter(c);
            if (latin != null)
            {
                index.English = index.Stroke = index.Zuyin = index.Hanpin = index.Hiragana = index.HangulJamo = latin;
                return index;
            }

            index.English = index.Stroke = index.Zuyin = index.Hanpin = index.Hiragana = index.HangulJamo = Other;

            if (c >= '\u3100' && c <= '\u312F')
            {
                index.Zuyin = c.ToString();
            }
            else if (c >= '\u3041' && c <= '\u30F6')
            {
                index.Hiragana = KanaRow(c);
            }
            else if (c >= '\uAC00' && c <= '\uD7A3')
            {
                index.HangulJamo = HangulInitials[(c - 0xAC00) / 588].ToString();
            }
            else if (c >= '\u3131' && c <= '\u314E' && HangulInitials.IndexOf(c) >= 0)
            {
                index.HangulJamo = c.ToString();
            }
            else if (c >= '\u4E00' && c <= '\u9FFF')
            {
                string initial = PinyinInitial(c);
                if (initial != null)
                    index.Hanpin = initial;
            }

            return index;
        }

        private static string LatinLetter(char c)
        {
            // Accented letters count as their base letter ("É" is "E").
            string baseForm = c.ToString().Normalize(NormalizationForm.FormD);
            char b = char.ToUpperInvariant(baseForm[0]);
            if (b >= 'A' && b <= 'Z')
                return b.ToString();
            if (b >= '\uFF21' && b <= '\uFF3A')
                return ((char)(b - 0xFF21 + 'A')).ToString();
            if (b >= '\uFF41' && b <= '\uFF5A')
                return ((char)(b - 0xFF41 + 'A')).ToString();
            return null;
        }

        private static string KanaRow(char c)
        {
            // Katakana share the rows of the hiragana 0x60 below them.
            if (c >= '\u30A1')
                c = (char)(c - 0x60);
            for (int i = 0; i < KanaRowEnds.Length; i++)
            {
                if (c <= KanaRowEnds[i])
                    return KanaRowHeads[i].ToString();
            }
            return Other;
        }

        private static string PinyinInitial(char c)
        {
            if (_gb2312 == null)
            {
                try
                {
                    _gb2312 = Encoding.GetEncoding(936);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            byte[] bytes = _gb2312.GetBytes(c.ToString());
            if (bytes.Length != 2)
                return null;
            int code = bytes[0] * 256 + bytes[1];
            for (int i = 0; i < PinyinLetters.Length; i++)
            {
                if (code >= PinyinCodes[i] && code < PinyinCodes[i + 1])
                    return PinyinLetters[i].ToString();
            }
            return null;
        }
    }
}
