using System.IO;
using System.Text;
using GalreRix;
using Xunit;

namespace Tests.Data
{
    public class HashTests
    {
        // 024 hashes the permission, favourite and usual-category lists of an account with
        // xxHash64; clients compare the base64 text, so it must be the standard XXH64 (seed 0).
        [Fact]
        public void XxHash64OfStreamIsStandardDigest()
        {
            var maker = new HashMaker(HashMaker.HashMethod.xxHash_64);
            using (var ms = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
            {
                // XXH64("abc") = 0x44bc2cf5ad770999, as little-endian bytes.
                Assert.Equal("mQl3rfUsvEQ=", maker.HashFromStream(ms));
            }
        }
    }
}
