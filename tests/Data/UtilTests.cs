using System.IO;
using System.Text;
using WCCoreIndex;
using WCUtilSDK.Helpers;
using Xunit;

namespace Tests.Data
{
    public class UtilTests
    {
        // The chunked uploads of 027 (api/file, event files) pre-size a file, then write each
        // (possibly gzipped) chunk at its offset; a chunk longer than the chunk size is refused.
        [Fact]
        public void ChunksAreWrittenAtTheirOffsets()
        {
            var helper = new FileHelper();
            string path = Path.Combine(Path.GetTempPath(), "h024b-" + System.Guid.NewGuid().ToString("N"), "up.bin");
            string err;
            Assert.True(helper.CreateFile(path, 6, out err));

            byte[] gz;
            Assert.True(helper.GZipCompress(Encoding.ASCII.GetBytes("def"), out gz));
            byte[] chunk = null;
            Assert.True(helper.GZipDecompress(gz, ref chunk));

            Assert.True(helper.WriteFile(path, 3, 3, chunk, out err));
            Assert.True(helper.WriteFile(path, 0, 3, Encoding.ASCII.GetBytes("abc"), out err));
            Assert.False(helper.WriteFile(path, 0, 2, Encoding.ASCII.GetBytes("abc"), out err));
            Assert.Equal("abcdef", File.ReadAllText(path));

            helper.DeleteFile(path);
            Assert.False(File.Exists(path));
            Directory.Delete(Path.GetDirectoryName(path));
            Assert.False(helper.GZipDecompress(Encoding.ASCII.GetBytes("not gzip"), ref chunk));
        }

        // Contact lists filtered by index tab (027 api/contact with an index) match these keys.
        [Fact]
        public void IndexKeysFollowTheFirstCharacter()
        {
            Assert.Equal("S", IndexHelper.MakeIndex(" smith").English);
            Assert.Equal("W", IndexHelper.MakeIndex("\u738B\u5C0F\u660E").Hanpin);
            Assert.Equal("\u3055", IndexHelper.MakeIndex("\u30B5\u30C8\u30A6").Hiragana);
            Assert.Equal("\u3131", IndexHelper.MakeIndex("\uAE40").HangulJamo);
            Assert.Equal("#", IndexHelper.MakeIndex("123").English);
            Assert.Equal(string.Empty, IndexHelper.MakeIndex(null).English);
        }
    }
}
