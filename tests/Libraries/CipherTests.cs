/*
 * Checks the crypto and serialization helpers through round trips and fixed outputs. It covers AES
 * text and byte encryption with and without an IV, encrypted JSON and BSON object conversion,
 * hashes of fixed input, and salted password hashing that verifies only its own text.
 */
using System.Text;
using GalreRix;
using Xunit;

namespace Tests.Libraries
{
    public class CipherTests
    {
        class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void Aes256RoundTripsAndWrongKeyFails()
        {
            var aes = new AES256Cipher();
            var iv = aes.GenerateIV();
            // The same IV object goes to both encode and decode, and the non-ASCII text checks
            // that such characters survive the Base64 string path.
            var secret = aes.EncodeToBase64String("card data 名片", "a key", iv);
            Assert.NotEqual("card data 名片", secret);
            Assert.Equal("card data 名片", aes.DecodeFromBase64String(secret, "a key", iv));

            // A null IV is accepted on both sides, so bytes round trip without one.
            var bytes = aes.EncodeTo(Encoding.UTF8.GetBytes("raw"), "a key", null);
            Assert.Equal("raw", Encoding.UTF8.GetString(aes.DecodeFrom(bytes, "a key", null)));
            string wrong;
            // A wrong key may throw CryptographicException or return other bytes; either way wrong
            // ends up not equal to "raw".
            try { wrong = Encoding.UTF8.GetString(aes.DecodeFrom(bytes, "another key", null)); }
            catch (System.Security.Cryptography.CryptographicException) { wrong = null; }
            Assert.NotEqual("raw", wrong);
        }

        [Fact]
        public void AesJsonAndBsonRoundTrip()
        {
            // AESJson is keyed by "k" with a null second argument, and EncodeTo and DecodeFrom<T>
            // carry a Sample through with both properties intact.
            var json = new AESJson("k", null);
            var obj = json.DecodeFrom<Sample>(json.EncodeTo(new Sample { Name = "n", Count = 3 }));
            Assert.Equal("n", obj.Name);
            Assert.Equal(3, obj.Count);

            var back = BsonConverter.FromString<Sample>(BsonConverter.ToString(new Sample { Name = "b", Count = 7 }));
            Assert.Equal(7, back.Count);
            // An empty byte array gives null instead of an exception.
            Assert.Null(BsonConverter.FromBytes<Sample>(new byte[0]));
        }

        [Fact]
        public void HashesGiveKnownValues()
        {
            // The MD5 result is Base64 text, where 16 digest bytes become 24 characters ending in
            // "==".
            Assert.Equal("XrY7u+Ae7tCTyyK7j1rNww==", HashMaker.MD5("hello world"));
            // This result is 44 Base64 characters, that is 32 bytes.
            Assert.Equal("uU0nuZNNPgilLlLX2n2r+sSE7+N6U4DukIj3rOLvzek=", new HashMaker().HashFromString("hello world"));
            // Whitespace-only input gives an empty string, not a hash.
            Assert.Equal(string.Empty, new HashMaker().HashFromString("  "));
            // The string overload matches the Encoding.Unicode byte overload, so it hashes the
            // UTF-16 little-endian bytes of the text.
            Assert.Equal(SHA1Cipher.HashString(Encoding.Unicode.GetBytes("abc")), SHA1Cipher.HashString("abc"));
            Assert.Equal("", SHA1Cipher.HashString((string)null));
        }

        [Fact]
        public void Pbkdf2PasswordsMatchOnlyTheirText()
        {
            var stored = PBKDF2Cipher.EncryptPlainText("secret");
            // The same text gives a different stored string on each call, so IsTextEqual must
            // recover the varying part from the stored string to compare.
            Assert.NotEqual(stored, PBKDF2Cipher.EncryptPlainText("secret"));
            Assert.True(PBKDF2Cipher.IsTextEqual("secret", stored));
            // The comparison is case-sensitive.
            Assert.False(PBKDF2Cipher.IsTextEqual("Secret", stored));
            // A stored value without the expected layout makes IsTextEqual return false rather
            // than throw.
            Assert.False(PBKDF2Cipher.IsTextEqual("secret", "no-separator"));
            // Empty text gives null, not a stored value.
            Assert.Null(PBKDF2Cipher.EncryptPlainText(""));
        }
    }
}
