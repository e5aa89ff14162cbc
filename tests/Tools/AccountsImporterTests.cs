/*
 * Tests for the spreadsheet account helpers and the connection check, run against a fresh SQLite
 * database. One helper gives each test its own temporary .xlsx path, and another builds the
 * database, sets a licence record that allows exactly two more accounts, and puts the admin login
 * into the shared app settings that the importer reads. The import tests record every progress
 * report passed to the importer's callback, whose return value decides whether the import goes on.
 * They then compare those reports with the accounts and groups that were stored. The "Database"
 * collection keeps these tests from running in parallel with other tests that touch the same
 * global settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Tests.Sqlite;
using TorraRel.Models;
using TorraRel.Utils;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCRegModule.RegInfo;
using Xunit;
using ImportInfo = TorraRel.Models.ExcelHelper.ImportInfo;
using ImportStatus = TorraRel.Models.ExcelHelper.ImportStatus;

namespace Tests.Tools
{
    /// <summary>
    /// 014 below its screens: the sample sheet, and a sheet of accounts imported into the WCC
    /// database (SQLite) through WCDatabase, behind the licence's account limit.
    /// </summary>
    [Collection("Database")]
    public class AccountsImporterTests
    {
        private static string TempXlsx()
        {
            // The Guid in "N" format (32 hex digits, no hyphens) gives every call a new file name,
            // so leftover files from earlier runs never collide.
            return Path.Combine(Path.GetTempPath(), "accounts_" + Guid.NewGuid().ToString("N") + ".xlsx");
        }

        [Fact]
        public void SampleFileIsWrittenAndReadsBack()
        {
            string path = TempXlsx();
            try
            {
                // The sample file is written and then parsed with the same reader the import uses,
                // so this checks the write and the read as one round trip.
                Assert.Equal(ExcelHelper.RetCode.Success, ExcelHelper.WriteSampleFile(path, null));
                List<TorraRel.Models.Account> accounts;
                Assert.Equal(ExcelHelper.RetCode.Success, ExcelHelper.ReadExcelEntries(path, out accounts));
                var sample = Assert.Single(accounts);
                // Comparing two six-element arrays checks all the sample's fields in one
                // assertion, including ForceUpdate, which the sample sets to true.
                Assert.Equal(new object[] { "sample_001", "123456", "noreply@example.com", "/users/sample_001", "Group1;Group2", true },
                    new object[] { sample.Name, sample.Password, sample.Email, sample.MyRootCategoryPath, sample.Groups, sample.ForceUpdate });
            }
            finally
            {
                // The delete is in finally, so the temporary file goes away even when an assertion
                // above fails.
                File.Delete(path);
            }
        }

        /// <summary>A database licensed for two accounts more than it has, with an administrator that can log in.</summary>
        private static DataFolder LicensedDatabase(out long accountCount)
        {
            // Migration is set before the data folder is initialized and before the first context
            // is created.
            WCCDbContext.SetMigration();
            var folder = new DataFolder().Initialize<WCCDbContext>();
            using (var db = new WCCDbContext())
            {
                // Tables are created only when no admin is found, so a database that already has
                // its admin is reused as it is.
                if (new AccountRepository(db).GetAdmin() == null) db.OnCreatingTables();
                var repo = new AccountRepository(db);
                // The count includes the admin. With only the admin, count is 1 and the licence
                // below allows 3 accounts, leaving room for exactly two imports.
                accountCount = repo.GetAllAccounts().Count();
                new DbInfoRepository(db).RegDbInfoString = RegInfoChooser.ConvertToDbInfo(new RegInfoWebAPI { Accounts = accountCount + 2, Enabled = true });
                repo.UpdateAccountEmail(repo.GetAdmin().Guid, "admin@example.com");
            }
            // The importer and the connection checks log in with these three settings. The test
            // that sets a wrong password shows an import fails when they don't match this
            // database.
            WCAppSetting.Current.DBConf_ConnectionString = "name=WCCDbContext";
            WCAppSetting.Current.DBConf_AccountName = "admin";
            WCAppSetting.Current.DBConf_AccountPassword = "aaaaaa";
            // Callers wrap the returned folder in using, so it is disposed when the test ends.
            return folder;
        }

        // The configuration screen reads a site's web.config, whose |DataDirectory| is the site's App_Data.
        [Fact]
        public void ConfigurationCheckOpensTheDatabaseOfTheSitesWebConfig()
        {
            string site = Path.Combine(Path.GetTempPath(), "site_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "App_Data"));
            // A minimal web.config that has only the named connection string, with the
            // |DataDirectory| placeholder in its data source.
            File.WriteAllText(Path.Combine(site, "Web.config"), "<configuration><connectionStrings><add name=\"WCCDbContext\" connectionString=\"Data Source=|DataDirectory|WCC.db\" /></connectionStrings></configuration>");
            string conn = AppUtils.GetConnectionString(Path.Combine(site, "Web.config"), "WCCDbContext");
            long count;
            using (var folder = LicensedDatabase(out count))
            {
                // At this point no WCC.db exists in the site's App_Data, so verification must
                // fail, and the next line checks that the failed attempt did not create the file.
                Assert.Equal(AppUtils.RetCode.Error_InvalidConnectionString, AppUtils.VerifyConnectionString(conn, "admin", "site-pw1"));
                Assert.False(File.Exists(Path.Combine(site, "App_Data", "WCC.db")));

                using (var db = new WCCDbContext())
                {
                    // The admin gets a password in the test's database. It is saved before the
                    // copy below so that the copied file contains it.
                    new AccountRepository(db).GetAdmin().SetPassword("site-pw1", true);
                    db.SaveChanges();
                }
                // Once the database is copied into the site's App_Data, the same connection string
                // and password verify. This shows the string points at that folder rather than at
                // the test's own data folder.
                File.Copy(Path.Combine(folder.Path, "wcc.db"), Path.Combine(site, "App_Data", "WCC.db"));
                Assert.Equal(AppUtils.RetCode.Success, AppUtils.VerifyConnectionString(conn, "admin", "site-pw1"));
            }
            Directory.Delete(site, true);
        }

        /// <summary>
        /// Writes a sheet whose A1 holds a header and whose row r of the arguments goes to sheet
        /// row r + 2, one value per column from A. Rows shorter than others leave their trailing
        /// cells empty, and SetValue keeps typed values such as booleans.
        /// </summary>
        private static string Sheet(params object[][] rows)
        {
            string path = TempXlsx();
            using (var workbook = new XLWorkbook())
            {
                var ws = workbook.Worksheets.Add("Accounts");
                ws.Cell(1, 1).Value = "Account Name";
                for (int r = 0; r < rows.Length; r++)
                {
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        ws.Cell(r + 2, c + 1).SetValue(rows[r][c]);
                    }
                }
                workbook.SaveAs(path);
            }
            return path;
        }

        [Fact]
        public void SheetIsImportedUpToTheLicenceLimit()
        {
            // Five rows: a complete one; a name containing a space with a short password; an empty
            // row; and two rows with only a name and password. The licence allows just two new
            // accounts.
            string path = Sheet(
                new object[] { "alice", "secret1", "alice@example.com", "", "Sales; Support", false },
                new object[] { "bob smith", "pw" },
                new object[] { "", "" },
                new object[] { "carol", "secret3" },
                new object[] { "dave", "secret4" });
            long count;
            using (LicensedDatabase(out count))
            {
                var reports = new List<ImportInfo>();
                Assert.Equal(ExcelHelper.RetCode.Success, ExcelHelper.ImportExcel(path, info => { reports.Add(info); return true; }));

                // The importer reports exactly one limit warning, with the maximum (count + 2),
                // the current count, and 4 accounts to import. The empty row is not counted, so 5
                // rows become 4.
                var warning = reports.Single(r => r.Status == ImportStatus.CheckAccountNumber_Warning);
                Assert.Equal(new long[] { count + 2, count, 4 }, new[] { warning.Act_MaxCount, warning.Act_CurCount, warning.Import_AccountCount });
                // Only alice and carol are stored. The "bob smith" row is rejected, and dave fails
                // because alice and carol use up the two free places.
                Assert.Equal(new[] { "alice", "carol" }, reports.Where(r => r.Status == ImportStatus.Importing_Success).Select(r => r.Import_AccountName));
                Assert.Equal(new[] { "bob smith", "dave" }, reports.Where(r => r.Status == ImportStatus.Importing_Failed).Select(r => r.Import_AccountName));
                var last = reports.Last();
                // The final report totals 2 done and 2 failed. The empty row is counted in
                // neither.
                Assert.Equal(new long[] { 2, 2 }, new[] { last.Import_Done, last.Import_Failed });

                using (var db = new WCCDbContext())
                {
                    var repo = new AccountRepository(db);
                    Assert.Null(repo.GetAccountByName("dave"));
                    var alice = repo.GetAccountByName("alice");
                    Assert.Equal("alice@example.com", alice.Email);
                    // alice keeps the false from her sheet, while carol has no value in that
                    // column and ends up with ForceUpdate true.
                    Assert.False(alice.ForceUpdate);
                    Assert.True(repo.GetAccountByName("carol").ForceUpdate);
                    // "Sales; Support" is split at the semicolon with the space trimmed, which
                    // gives exactly these two groups. They are sorted because the repository's
                    // order is not asserted.
                    Assert.Equal(new[] { "Sales", "Support" }, repo.GetAllGroups().Select(g => g.GroupName).OrderBy(n => n));
                }
            }
            File.Delete(path);
        }

        [Fact]
        public void NothingIsImportedWithoutAnAdminLoginOrWhenTheWarningIsDeclined()
        {
            string path = Sheet(new object[] { "alice", "secret1" }, new object[] { "carol", "secret3" }, new object[] { "dave", "secret4" });
            long count;
            using (LicensedDatabase(out count))
            {
                // With a wrong admin password the importer cannot log in, so it returns Failed and
                // its last report is an Error.
                WCAppSetting.Current.DBConf_AccountPassword = "wrong!";
                var reports = new List<ImportInfo>();
                Assert.Equal(ExcelHelper.RetCode.Failed, ExcelHelper.ImportExcel(path, info => { reports.Add(info); return true; }));
                Assert.Equal(ImportStatus.Error, reports.Last().Status);

                WCAppSetting.Current.DBConf_AccountPassword = "aaaaaa";
                reports.Clear();
                // The callback returns false only for the limit warning, which declines the
                // import. That also ends in Failed with a final Error report.
                Assert.Equal(ExcelHelper.RetCode.Failed, ExcelHelper.ImportExcel(path, info => { reports.Add(info); return info.Status != ImportStatus.CheckAccountNumber_Warning; }));
                Assert.Equal(ImportStatus.Error, reports.Last().Status);

                using (var db = new WCCDbContext())
                {
                    // Neither attempt added an account, so the count is still what it was before
                    // both attempts.
                    Assert.Equal(count, new AccountRepository(db).GetAllAccounts().Count());
                }
            }
            File.Delete(path);
        }
    }
}
