/*
 * Checks the first-character index keys that IndexHelper.MakeIndex builds for several scripts,
 * including leading spaces, digits and null input.
 */
using WCCoreIndex;
using Xunit;

namespace Tests.Data
{
    public class UtilTests
    {
        // Contact lists filtered by index tab (027 api/contact with an index) match these keys.
        [Fact]
        public void IndexKeysFollowTheFirstCharacter()
        {
            // The leading space is skipped and the letter comes back upper-cased.
            Assert.Equal("S", IndexHelper.MakeIndex(" smith").English);
            Assert.Equal("W", IndexHelper.MakeIndex("\u738B\u5C0F\u660E").Hanpin);
            Assert.Equal("\u3055", IndexHelper.MakeIndex("\u30B5\u30C8\u30A6").Hiragana);
            Assert.Equal("\u3131", IndexHelper.MakeIndex("\uAE40").HangulJamo);
            Assert.Equal("#", IndexHelper.MakeIndex("123").English);
            // Null input gives an empty key rather than an exception.
            Assert.Equal(string.Empty, IndexHelper.MakeIndex(null).English);
        }
    }
}
