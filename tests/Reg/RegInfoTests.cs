/*
 * Tests how the registration module picks, stores and converts licence records. Each database test
 * runs inside a DataFolder initialised for RegDbContext and disposed at the end.
 * RegInfoChooser.SelectRegInfo picks the record in force and SetRegInfo stores one.
 * ConvertToDbInfo and ConvertFromDbInfo turn a record into the string kept in the database and
 * back.
 */
using System;
using System.Collections.Generic;
using Tests.Sqlite;
using WCRegModule.Model;
using WCRegModule.RegInfo;
using Xunit;

namespace Tests.Reg
{
    [Collection("Database")]
    public class RegInfoTests
    {
        [Fact]
        public void WithoutALicenceServerTheServerIsUnregistered()
        {
            using (new DataFolder().Initialize<RegDbContext>())
            {
                // With a fresh registration database and nothing stored, the chooser falls back to
                // RegInfoDefault.
                RegInfoBase info = RegInfoChooser.SelectRegInfo();

                Assert.IsType<RegInfoDefault>(info);
                Assert.False(info.IsRegistered);
                // Setting a server GUID on the default record is refused.
                Assert.False(info.SetCurrentServerGuid(Guid.NewGuid().ToString("N")));
                Assert.False(info.IsPassCountCheck());
                Assert.False(info.IsEnableClientAPI());
                // With the default record even zero accounts count as over the limit, so no
                // account can be added.
                Assert.True(info.IsExceedAccountLimit(0));
                // the refusal is what was saved, and what is read next time
                Assert.False(RegInfoChooser.GetRegInfo<RegInfoDefault>().IsRegistered);
                // the registration database keeps its version
                using (var db = new RegDbContext())
                    new WCRegModule.Helpers.RegDbHelper(db).TryUpgradeVersion(2, null);
                // A fresh context reads the version, showing that TryUpgradeVersion stored it in
                // the database.
                using (var db = new RegDbContext())
                    Assert.Equal(2, new WCRegModule.Helpers.RegDbHelper(db).Version);
            }
        }

        [Fact]
        public void WebRegistrationRecordIsChosenAndKeepsItsLimits()
        {
            using (new DataFolder().Initialize<RegDbContext>())
            {
                RegInfoChooser.SetRegInfo(new RegInfoDefault());
                // With both a default and a web record stored, SelectRegInfo must choose the web
                // one.
                RegInfoChooser.SetRegInfo(new RegInfoWebAPI { Accounts = 5, Enabled = true, HardwareUniqueSet = new HashSet<string> { "osid-1" } });

                RegInfoBase info = RegInfoChooser.SelectRegInfo();

                Assert.IsType<RegInfoWebAPI>(info);
                Assert.True(info.IsEnabled());
                Assert.False(info.IsExceedAccountLimit(4));
                // With Accounts = 5, a count of 4 is within the limit and 5 already exceeds it.
                Assert.True(info.IsExceedAccountLimit(5));
                // no hardware id from the licence server matches the registered ones
                Assert.False(info.IsValidHardwareInfo());
            }
        }

        [Fact]
        public void DbInfoStringRoundTripsAndRejectsOthers()
        {
            // Both expiry times lie in the past, so the decoded record must report itself as
            // expired.
            var info = new RegInfoWebAPI { Accounts = 7, ExpireTimeS = DateTime.Now.AddDays(-2), ExpireTimeE = DateTime.Now.AddDays(-1) };

            RegInfoBase back = RegInfoChooser.ConvertFromDbInfo(RegInfoChooser.ConvertToDbInfo(info));

            Assert.IsType<RegInfoWebAPI>(back);
            Assert.Equal(7, back.Accounts);
            Assert.True(back.IsExpired());
            // A string whose prefix the chooser does not accept, and one without the separator,
            // both decode to null.
            Assert.Null(RegInfoChooser.ConvertFromDbInfo("v1.0_TEST;" + Convert.ToBase64String(new byte[16])));
            Assert.Null(RegInfoChooser.ConvertFromDbInfo("no separator"));
        }
    }
}
