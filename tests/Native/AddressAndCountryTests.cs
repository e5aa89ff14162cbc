/*
 * Drives AddressUtility and CountryUtility and the lower wrapper beneath them. It covers detecting
 * a country and format from address parts, laying parts out by format, building a map query,
 * listing country names per language, and refusing bad input or buffers that are too small.
 */
using System;
using System.Linq;
using System.Text;
using WCAddressUtility;
using Xunit;

namespace Tests.Native
{
    // 002 over the native stand-ins of 025 (worldcard_address) and 008 (PPLangCSVdll, language.csv).
    public class AddressAndCountryTests
    {
        [Fact]
        public void AddressFormatIDDetectsCountryAndFormatFromTheParts()
        {
            var util = new AddressUtility();
            // Name and code are StringBuilders passed by ref so the call can fill them; both start
            // empty, which leaves detection to the address parts.
            StringBuilder name = new StringBuilder(""), code = new StringBuilder("");

            int format = util.AddressFormatID("1-1 Chiyoda", "Chiyoda-ku", "Tokyo", "100-0001", ref name, ref code, -1, -1, 0);

            // With no code given, the Tokyo parts give format 4, "Japan" and "jp".
            Assert.Equal(4, format);
            Assert.Equal("Japan", name.ToString());
            Assert.Equal("jp", code.ToString());
        }

        [Fact]
        public void AddressFormatIDNamesAGivenCountryCodeInTheSystemLanguageAndKeepsAGivenFormat()
        {
            var util = new AddressUtility();
            // Here the country code is given in advance as "tw".
            StringBuilder name = new StringBuilder(""), code = new StringBuilder("tw");

            // The given format 3 comes back unchanged, and the name for "tw" is filled in Chinese.
            Assert.Equal(3, util.AddressFormatID("", "", "", "", ref name, ref code, 3, -1, 2));
            Assert.Equal("台灣", name.ToString());
        }

        [Fact]
        public void FullAddressLaysThePartsOutInTheFormatsOrder()
        {
            var util = new AddressUtility();

            // Format 2 orders the parts as street, city, state zip, country.
            Assert.Equal("1 Main St, Springfield, IL 62701, United States", util.FullAddress("1 Main St", "Springfield", "IL", "62701", "United States", 2));
            // The placeholder parts show the order of format 3: street, zip city, state, country.
            Assert.Equal("[STREET], [ZIP] [CITY], [STATE], [COUNTRY]", util.FullAddress("[STREET]", "[CITY]", "[STATE]", "[ZIP]", "[COUNTRY]", 3));
            // No format given: the country's, and empty parts are left out.
            Assert.Equal("日本 100-0001 東京都 千代田区", util.FullAddress(null, "千代田区", "東京都", "100-0001", "日本", -1));
        }

        [Fact]
        public void GoogleMapAddressJoinsThePartsIntoAQuery()
        {
            // Spaces become '+', and the parts are joined with commas with the country code last.
            Assert.Equal("1+Main+St,Springfield,IL,62701,us", new AddressUtility().GoogleMapAddress("1 Main St", "Springfield", "IL", "62701", "us"));
        }

        [Fact]
        public void CountryListComesInTheAskedLanguage()
        {
            var util = new CountryUtility();

            var en = util.GetCountryList("en").ToList();
            var ja = util.GetCountryList("ja").ToList();

            // Both languages list the same codes in the same order; only the names differ.
            Assert.Equal(en.Select(c => c.CountryCode), ja.Select(c => c.CountryCode));
            Assert.Contains(en, c => c.CountryCode == "tw" && c.CountryName == "Taiwan");
            Assert.Equal("日本", ja.Single(c => c.CountryCode == "jp").CountryName);
        }

        [Fact]
        public void CountryNameOfACodeInALanguage()
        {
            Assert.Equal("Japon", new CountryUtility().GetCountryName("jp", "fr"));
        }

        [Fact]
        public void UnknownLanguageColumnOrCountryIsAnError()
        {
            var util = new CountryUtility();

            // Assert.Throws matches the exact type, so these calls throw a plain Exception.
            Assert.Throws<Exception>(() => util.GetCountryList("xx"));
            Assert.Throws<Exception>(() => util.GetCountryName("jp", "xx"));
            Assert.Throws<Exception>(() => util.GetCountryName("zz", "en"));
        }

        [Fact]
        public void TooSmallBuffersAreRefusedBeforeTheNativeCall()
        {
            var dll = new WorldCardAddressNet.WorldCardAddressNet();
            // The code buffer has capacity 3 and the address buffer 20, while the "x" in name
            // shows what a failed call writes back.
            StringBuilder name = new StringBuilder("x", 16), code = new StringBuilder(3), address = new StringBuilder(20);

            // The call returns -1 and leaves name holding a single '\0'.
            Assert.Equal(-1, dll.AddressFormatID("s", "c", "p", "z", ref name, -1, ref code, -1, 0));
            Assert.Equal("\0", name.ToString());
            // The laid-out address is longer than the capacity of 20, so the call returns -1.
            Assert.Equal(-1, dll.FullAddress("1 Main St", "Springfield", "IL", "62701", "us", 2, ref address));
            Assert.Equal(-1, dll.GoogleMapAddress("1 Main St", "Springfield", "IL", "62701", "us", ref address));
        }
    }
}
