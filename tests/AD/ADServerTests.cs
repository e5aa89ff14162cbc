/*
 * Runs ADServerRepository against the slapd test directory, each test on a fresh WccDb. The tests
 * cover listing and counting accounts, checking the service login, importing all accounts or a
 * chosen list, the licence limit, and verifying logins. The Import helper records every progress
 * code the repository reports, so a test can check the whole sequence or just the last code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tests.Data;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using Xunit;
using ImportRetCode = WCDatabase.Repository.ADServerRepository.ImportRetCode;

namespace Tests.AD
{
    /// <summary>
    /// 024's ADServerRepository against the test directory: alice and bob are enabled (alice in
    /// Sales), carol is disabled; all three have primary group 513 (Domain Users).
    /// </summary>
    [Collection("Database")]
    public class ADServerTests : IClassFixture<LdapDirectory>
    {
        /// <summary>
        /// A null list imports the whole directory through DoImport, and any other list goes to
        /// DoImportV2 with those names. The progress callback appends each code and always returns
        /// true.
        /// </summary>
        private static bool Import(WccDb w, ADServerInfo info, List<string> chosen, List<ImportRetCode> codes)
        {
            Func<int, int, ImportRetCode, bool> progress = (i, total, code) => { codes.Add(code); return true; };
            var repo = new ADServerRepository(w.Db);
            return chosen == null ? repo.DoImport(info, progress) : repo.DoImportV2(info, chosen, progress);
        }

        private static Account Find(WccDb w, string name)
        {
            // Returns null when no account has the name. SingleOrDefault throws if two accounts
            // share it.
            return w.Db.Set<Account>().SingleOrDefault(a => a.Name == name);
        }

        [Fact]
        public void AccountsOfTheServerAreListedAndCountedWithoutDisabledOrExcludedOnes()
        {
            using (var w = new WccDb())
            {
                var repo = new ADServerRepository(w.Db);
                List<ADAccountDetail> list = repo.GetAccountList(LdapDirectory.Server());
                // Carol is missing because she is disabled. The names are sorted, so the order the
                // directory returns them in does not matter.
                Assert.Equal(new[] { "alice", "bob" }, list.Select(a => a.sAMAccountName).OrderBy(n => n));
                ADAccountDetail alice = list.Single(a => a.sAMAccountName == "alice");
                Assert.Equal("Alice Chen", alice.DisplayName);
                Assert.Equal("alice@corp.test", alice.Email);
                Assert.Contains("CN=Sales,CN=Users,DC=corp,DC=test", alice.MemberOf);
                // The Domain Users DN, built from the base DN by GetDomainUsersDN, is expected in
                // MemberOf too.
                Assert.Contains(WCADServerInfo.GetDomainUsersDN(LdapDirectory.BaseDN), alice.MemberOf);

                ADServerInfo info = LdapDirectory.Server();
                info.ExcludedAccounts.Add("bob");
                // Excluding bob leaves 2 - 1 = 1 counted account.
                Assert.Equal(1, repo.GetAccountCount(info));
            }
        }

        [Fact]
        public void AWrongServiceLoginIsAnInvalidServer()
        {
            using (var w = new WccDb())
            {
                var repo = new ADServerRepository(w.Db);
                Assert.True(repo.IsValidServerInfo(LdapDirectory.Server()));
                Assert.False(repo.IsValidServerInfo(LdapDirectory.Server("wrong")));
                // With a failed login the count is 0, and the call does not throw.
                Assert.Equal(0, repo.GetAccountCount(LdapDirectory.Server("wrong")));

                var codes = new List<ImportRetCode>();
                Assert.False(repo.DoImport(LdapDirectory.Server("wrong"), (i, t, c) => { codes.Add(c); return true; }));
                // DoImport returns false and reports exactly one code, InvalidADServerInfo, before
                // doing anything else.
                Assert.Equal(new List<ImportRetCode> { ImportRetCode.InvalidADServerInfo }, codes);
            }
        }
        [Fact]
        public void ImportAllCreatesEnabledAccountsWithRootFoldersAndGroups()
        {
            using (var w = new WccDb())
            {
                w.Register(10);
                ADServerInfo info = LdapDirectory.Server();
                info.IsCreateMyRootCategory = true;
                info.IsBuildGroupRelationship = true;
                var codes = new List<ImportRetCode>();
                Assert.True(Import(w, info, null, codes));
                Assert.Equal(ImportRetCode.Completed, codes.Last());

                Account alice = Find(w, "alice");
                Assert.Equal(AccountType.ADServer, alice.HostType);
                Assert.Equal("Alice Chen", alice.DisplayName);
                // Bob is expected with a display name equal to his account name.
                Assert.Equal("bob", Find(w, "bob").DisplayName);
                Assert.Null(Find(w, "carol"));
                // Importing saves exactly one server record. Its alias is expected as "corp.test",
                // the DC parts of the base DN joined with dots.
                WCADServerInfo server = w.Db.Set<WCADServerInfo>().Single();
                Assert.Equal("corp.test", server.Alias);
                Assert.Equal(server.Guid, alice.ADServerGuid);

                // Alice's root category carries her account name.
                Assert.Equal("alice", new CategoryRepository(w.Db).GetByGuid(alice.MyRootCategoryGuid.Value).CategoryName);
                var accounts = new AccountRepository(w.Db);
                // Only alice is in Sales. Domain Users, on the next line, holds both imported
                // accounts.
                Assert.Single(accounts.GetAllAccountsByGroup(accounts.GetGroupByName("CN=Sales,CN=Users,DC=corp,DC=test").Guid));
                Assert.Equal(2, accounts.GetAllAccountsByGroup(accounts.GetGroupByName(WCADServerInfo.GetDomainUsersDN(LdapDirectory.BaseDN)).Guid).Count());

                // A second run finds them existing and adds nobody.
                Assert.True(Import(w, info, null, codes));
                // Running again still leaves exactly two AD accounts.
                Assert.Equal(2, w.Db.Set<Account>().Count(a => a.HostType == AccountType.ADServer));
            }
        }

        [Fact]
        public void ImportOfAChosenListTakesOnlyThoseAndNoFoldersOrGroupsUnlessAsked()
        {
            using (var w = new WccDb())
            {
                w.Register(10);
                var codes = new List<ImportRetCode>();
                // Of the three names, only bob is imported: carol is disabled and "nobody" is not
                // in the directory. The progress codes are exactly Normal and then Completed.
                Assert.True(Import(w, LdapDirectory.Server(), new List<string> { "bob", "carol", "nobody" }, codes));
                Assert.Equal(new List<ImportRetCode> { ImportRetCode.Normal, ImportRetCode.Completed }, codes);
                Account bob = Find(w, "bob");
                // Server() leaves IsCreateMyRootCategory and IsBuildGroupRelationship unset. So
                // bob gets no root category and no group is created.
                Assert.Null(bob.MyRootCategoryGuid);
                Assert.Null(Find(w, "alice"));
                Assert.Null(Find(w, "carol"));
                Assert.Null(new AccountRepository(w.Db).GetGroupByName("CN=Sales,CN=Users,DC=corp,DC=test"));

                codes.Clear();
                Assert.True(Import(w, LdapDirectory.Server(), new List<string> { "carol" }, codes));
                // A list holding only disabled accounts still returns true, but the only code
                // reported is NoADAccount.
                Assert.Equal(new List<ImportRetCode> { ImportRetCode.NoADAccount }, codes);
            }
        }

        [Fact]
        public void ImportStopsAtTheLicenceAccountLimit()
        {
            using (var w = new WccDb())
            {
                // A licence for one account lets one import through. The import then returns
                // false, with ExceedAccountLimit as its last code.
                w.Register(1);
                var codes = new List<ImportRetCode>();
                Assert.False(Import(w, LdapDirectory.Server(), null, codes));
                Assert.Equal(ImportRetCode.ExceedAccountLimit, codes.Last());
                Assert.Equal(1, w.Db.Set<Account>().Count(a => a.HostType == AccountType.ADServer));
            }
        }

        [Fact]
        public void ADLoginIsAcceptedWithTheDirectoryPasswordAndRefusedOtherwise()
        {
            using (var w = new WccDb())
            {
                w.Register(10);
                ADServerInfo info = LdapDirectory.Server();
                info.IsCreateMyRootCategory = true;
                Assert.True(Import(w, info, null, new List<ImportRetCode>()));
                var repo = new ADServerRepository(w.Db);
                // The import saved one server, and its Guid is used for the login checks.
                Guid server = repo.GetServerList().Single().Guid;

                Guid account;
                // Alice's directory password is accepted, and the out value is her local account's
                // Guid.
                Assert.Equal(RetCode.True, repo.VerifyAccount(server, "alice", "alicepw", out account));
                Assert.Equal(Find(w, "alice").Guid, account);
                Assert.Equal(RetCode.ErrorAccountInvalidPassword, repo.VerifyAccount(server, "alice", "wrong", out account));
                // Carol was never imported, so she is not found before her directory state
                // matters.
                Assert.Equal(RetCode.ErrorAccountNotFound, repo.VerifyAccount(server, "carol", "carolpw", out account));
                Assert.Equal(RetCode.True, repo.CheckADAccount(server, Find(w, "bob").Guid));

                // An account disabled in the directory is refused though it exists here.
                var carol = new Account { HostType = AccountType.ADServer, ADServerGuid = server, DisplayName = "carol" };
                carol.SetName("carol");
                w.Db.Set<Account>().Add(carol);
                w.Db.SaveChanges();
                // With a local carol account saved, the same call now gives ADAccountDisabled
                // instead of ErrorAccountNotFound. CheckADAccount on the next line gives the same
                // answer.
                Assert.Equal(RetCode.ErrorAccount_ADAccountDisabled, repo.VerifyAccount(server, "carol", "carolpw", out account));
                Assert.Equal(RetCode.ErrorAccount_ADAccountDisabled, repo.CheckADAccount(server, carol.Guid));
            }
        }
    }
}
