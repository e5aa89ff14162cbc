/*
 * Loads a JSON strings file, switches the active language by culture name or by LCID, and checks
 * lookups by string ID. It also checks what a missing file or a missing ID gives back.
 */
using System.IO;
using Sollano.PPMLangJson;
using Xunit;

namespace Tests.Libraries
{
    public class LangJsonTests
    {
        /// <summary>
        /// The data file is expected beside the test assembly, under Libraries/Data.
        /// </summary>
        static string File => Path.Combine(Path.GetDirectoryName(typeof(LangJsonTests).Assembly.Location), "Libraries", "Data", "strings.json");

        [Fact]
        public void StringsFollowTheActiveLanguage()
        {
            var lang = new PPMLangJson();
            Assert.True(lang.InitLanguageFile(File));
            Assert.True(lang.SetActiveLanguage_By_CultureName("zh-tw"));
            // " ids_ok " still finds IDS_OK, so IDs are trimmed and matched without regard to
            // case.
            Assert.Equal("確定", lang.GetStringByID(" ids_ok "));
            // LCID 9999 is still accepted, and lookups then give "OK".
            Assert.True(lang.SetActiveLanguage_By_LCID(9999));
            Assert.Equal("OK", lang.GetStringByID("IDS_OK"));
            // A missing ID comes back as itself, trimmed.
            Assert.Equal("IDS_MISSING", lang.GetStringByID("IDS_MISSING "));
        }

        [Fact]
        public void MissingFileLoadsNothing()
        {
            var lang = new PPMLangJson();
            Assert.False(lang.InitLanguageFile("/nonexistent/strings.json"));
            Assert.False(lang.SetActiveLanguage_By_CultureName("en-US"));
            // With nothing loaded, setting a language fails and lookups return the ID unchanged.
            Assert.Equal("IDS_OK", lang.GetStringByID("IDS_OK"));
        }
    }
}
