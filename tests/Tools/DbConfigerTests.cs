/*
 * Tests that ConfigModifier rewrites every connection string of a web.config from a user model,
 * and refuses bad input. xUnit builds a new instance for each test, so each test gets its own
 * temporary directory from the constructor, and Dispose removes it. Model points the web.config
 * path into that directory and fills in the server, login and database prefix.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TTDbConfiger;
using Xunit;

namespace Tests.Tools
{
    /// <summary>
    /// 022 below its screens: the rewrite of a web.config's connection strings. (Its connection
    /// test builds an EF model from the WPF assembly, which Mono cannot load, so it is not run here.)
    /// </summary>
    public class DbConfigerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dbconfiger_" + Guid.NewGuid().ToString("N"));

        public DbConfigerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private UserModel Model()
        {
            // These values make up the expected connection strings: server dbhost, login sa/pw,
            // and catalog prefix "wcc".
            return new UserModel { WebConfigFilePath = Path.Combine(_dir, "Web.config"), DBServer = "dbhost", Account = "sa", Password = "pw", DatabasePrefix = "wcc" };
        }

        [Fact]
        public void ApplyBacksUpAndRewritesEveryConnectionString()
        {
            var model = Model();
            string original =
                "<configuration><connectionStrings>" +
                "<add name=\"WCCDbContext\" connectionString=\"Data Source=old\" providerName=\"System.Data.SqlClient\" />" +
                "<add name=\"TTSessionDbContext\" connectionString=\"Data Source=old2\" providerName=\"System.Data.SQLite\" />" +
                "</connectionStrings></configuration>";
            File.WriteAllText(model.WebConfigFilePath, original);

            // The callback passed to Apply is a no-op here.
            Assert.Equal(RetCode.Success, new ConfigModifier(model).Apply(c => { }));

            // Before rewriting, the file is copied to a ".orig" file that holds the original text
            // unchanged.
            Assert.Equal(original, File.ReadAllText(model.WebConfigFilePath + ".orig"));
            var adds = XDocument.Load(model.WebConfigFilePath).Descendants("add").ToList();
            // providerName stays as it was on each entry; only connectionString is replaced.
            Assert.Equal(new[] { "System.Data.SqlClient", "System.Data.SQLite" }, adds.Select(a => (string)a.Attribute("providerName")));
            // The catalog is the prefix, an underscore and the lowercased entry name: "wcc" with
            // "WCCDbContext" gives "wcc_wccdbcontext".
            Assert.Equal(
                new[] { "Data Source=dbhost;Initial Catalog=wcc_wccdbcontext;User ID=sa;Password=pw;MultipleActiveResultSets=True",
                        "Data Source=dbhost;Initial Catalog=wcc_ttsessiondbcontext;User ID=sa;Password=pw;MultipleActiveResultSets=True" },
                adds.Select(a => (string)a.Attribute("connectionString")));
        }

        [Fact]
        public void ApplyRefusesMissingFieldsAndAMissingFile()
        {
            var model = Model();
            // No web.config has been written yet, so the missing file is reported.
            Assert.Equal(RetCode.Error_FileNotFound, new ConfigModifier(model).Apply(c => { }));
            // A password of only whitespace counts as missing.
            model.Password = " ";
            Assert.Equal(RetCode.Error_InvalidParameters, new ConfigModifier(model).Apply(c => { }));
            // Neither refusal leaves any file behind, not even a backup.
            Assert.Empty(Directory.GetFiles(_dir));
        }
    }
}
