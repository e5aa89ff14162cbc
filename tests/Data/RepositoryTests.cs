/*
 * Exercises the data repositories against a real SQLite file that WccDb builds. Each test makes
 * its own WccDb, hands its single open context to every repository it uses, and disposes it, which
 * deletes the temporary folder. WccDb's helpers insert categories and contacts through the same
 * repositories under test, and Register stores a registration that allows a given number of
 * accounts. The tests cover accounts and groups, the nested-set category tree, permissions,
 * contact fields, images and optimistic locking, search and paging, deletion and restore,
 * per-account folder lists, settings, logs, locks and event sessions.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCRegModule.RegInfo;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// A fresh SQLite file with the schema made from the entity model (through Migrations.Configuration)
    /// and the seed of WCCDbContext.OnCreatingTables (admin, root folder, settings). The one connection stays open,
    /// so the repositories' transaction scopes all work on it.
    /// </summary>
    sealed class WccDb : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's database file and event store apart, even when
        /// an earlier folder could not be deleted.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wcc_data_" + Guid.NewGuid().ToString("N"));
        public readonly WCCDbContext Db;
        /// <summary>
        /// Guid of the seeded admin account, read once in the constructor; tests pass it as the
        /// acting administrator and as the account whose views are queried.
        /// </summary>
        public readonly Guid Admin;

        public WccDb()
        {
            Directory.CreateDirectory(Folder);
            // The provider is looked up by its invariant name, so System.Data.SQLite must be
            // registered for the test process or GetFactory throws.
            DbConnection conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            // BinaryGUID=False stores GUIDs as text, and Foreign Keys=True turns on foreign key
            // enforcement, which SQLite leaves off per connection by default.
            conn.ConnectionString = "Data Source=" + Path.Combine(Folder, "wcc.db") + ";BinaryGUID=False;Foreign Keys=True";
            // The schema is created only when the file is new, and it always is here because the
            // folder was just made.
            WCCDbContext.SetInitializer(new CreateDatabaseIfNotExists<WCCDbContext>());
            Db = new WCCDbContext(conn, true);
            try
            {
                // Initialize(true) forces the initializer to run now, so the schema exists before
                // the connection is opened and the seed is written.
                Db.Database.Initialize(true);
                // Entity Framework leaves a connection it finds open as it is, instead of opening
                // and closing it for each operation.
                Db.Database.Connection.Open();
                Db.OnCreatingTables();
                // GetAdmin needs the seed that OnCreatingTables writes, so this call must come
                // after it.
                Admin = new AccountRepository(Db).GetAdmin().Guid;
            }
            catch
            {
                // A constructor that throws never reaches the caller's using block, so the folder
                // is removed here before the exception is rethrown.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Inserts under parent, or under the root when parent is null, and fails the test at once
        /// if the repository refuses, so later steps can rely on the category existing.
        /// </summary>
        public ContactCategory AddCategory(string name, ContactCategory parent = null)
        {
            var cate = new ContactCategory(name);
            Assert.Equal(RetCode.True, new CategoryRepository(Db).InsertTo(parent ?? new CategoryRepository(Db).GetRoot(), cate));
            return cate;
        }

        /// <summary>
        /// The contact is saved before it is linked, because AddContact needs its Guid, and the
        /// copy read back by Guid is returned, which later tests use for its fields and RowVersion.
        /// </summary>
        public WCContact AddContact(ContactCategory cate, string first, string last, string company)
        {
            var repo = new ContactRepository(Db);
            var contact = new WCContact();
            contact.Names.Add(new WCNameField { FirstName = first, LastName = last });
            contact.Companies.Add(new WCCompanyField { Name = company });
            repo.Add(contact);
            repo.SaveChanges();
            new CategoryRepository(Db).AddContact(cate.Guid, contact.Guid);
            return repo.GetByGuid(contact.Guid);
        }

        public void Register(int accounts)
        {
            // Enabled is always true here; for example, Register(1) lets bob be added and then
            // refuses carol.
            new DbInfoRepository(Db).RegDbInfoString = RegInfoChooser.ConvertToDbInfo(new RegInfoWebAPI { Accounts = accounts, Enabled = true });
        }

        public void Dispose()
        {
            Db.Dispose();
            // Only IOException is swallowed, so a folder still in use is left behind instead of
            // failing the test being disposed.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [Collection("Database")]
    public class RepositoryTests
    {
        [Fact]
        public void AdminSignsInWithTheSeededPasswordOnceItHasAnEmail()
        {
            using (var w = new WccDb())
            {
                var repo = new AccountRepository(w.Db);
                Guid guid;
                // The seeded credentials give AdminNoEmail rather than a password error, and guid
                // is still filled with the admin's Guid.
                Assert.Equal(RetCode.ErrorAccount_AdminNoEmail, repo.VerifyAccount("admin", "aaaaaa", out guid));
                Assert.Equal(w.Admin, guid);
                Assert.Equal(RetCode.True, repo.UpdateAccountInfo(w.Admin, new clsUpdateAccountInfo { strEmail = "admin@example.com" }, true));

                // Once the email is set, the same credentials return RetCode.True.
                Assert.Equal(RetCode.True, repo.VerifyAccount("admin", "aaaaaa", out guid));
                Assert.Equal(RetCode.ErrorAccountInvalidPassword, repo.VerifyAccount("admin", "wrong1", out guid));
                // An unknown name gives NotFound, distinct from the wrong-password result, so the
                // two cases can be told apart.
                Assert.Equal(RetCode.ErrorAccountNotFound, repo.VerifyAccount("nobody", "aaaaaa", out guid));
            }
        }

        [Fact]
        public void AccountsAreAddedOnlyWithinTheRegisteredLimitAndJoinGroups()
        {
            using (var w = new WccDb())
            {
                var repo = new AccountRepository(w.Db);
                var info = new clsUpdateAccountInfo { strEmail = "bob@example.com" };
                // unregistered: no account can be added
                Assert.Equal(RetCode.ErrorAccountExceedLimit, repo.AddAccount("bob", "secret1", info));

                w.Register(1);
                Guid bob;
                Assert.Equal(RetCode.True, repo.AddAccount("bob", "secret1", info, out bob));
                // A second bob is reported as a duplicate even though the limit of one is already
                // reached, so the name check is answered before the limit check.
                Assert.Equal(RetCode.ErrorAccountExisted, repo.AddAccount("bob", "secret2", info));
                Assert.Equal(RetCode.ErrorAccountExceedLimit, repo.AddAccount("carol", "secret1", info));

                Guid team;
                Assert.Equal(RetCode.True, repo.AddGroup("Team", "sales team", out team));
                Assert.Equal(RetCode.ErrorGroupExisted, repo.AddGroup("Team"));
                // Passing bob as the acting account gives ErrorWrongAdmin, where the admin's Guid
                // on the next line succeeds.
                Assert.Equal(RetCode.ErrorWrongAdmin, repo.AddAccountIntoGroup(bob, bob, team));
                Assert.Equal(RetCode.True, repo.AddAccountIntoGroup(w.Admin, bob, team));
                Assert.Equal(new[] { bob }, repo.GetAllAccountsByGroup(team).Select(a => a.Guid).ToArray());

                // Removing the account also takes it out of the group, so the member list comes
                // back empty.
                Assert.Equal(RetCode.True, repo.RemoveAccount(bob));
                Assert.Empty(repo.GetAllAccountsByGroup(team));
            }
        }

        [Fact]
        public void CategoryTreeKeepsItsNestedSetsThroughInsertMoveAndDelete()
        {
            using (var w = new WccDb())
            {
                var repo = new CategoryRepository(w.Db);
                var sales = w.AddCategory("Sales");
                var north = w.AddCategory("North", sales);
                var support = w.AddCategory("Support");
                // Sales already exists under the root, so a second Sales there is refused by name.
                Assert.Equal(RetCode.ErrorCategoryDuplicateName, repo.InsertTo(repo.GetRoot(), new ContactCategory("Sales")));

                // Going by the checks that follow, North moves under Support: Support then has
                // North as its only descendant, and Sales is left a leaf.
                Assert.Equal(RetCode.True, repo.MoveTo(support, north));
                Assert.Equal(new[] { "North" }, repo.GetDescendants(repo.GetByGuid(support.Guid)).Select(c => c.CategoryName).ToArray());
                Assert.True(repo.IsLeaf(repo.GetByGuid(sales.Guid)));

                var contact = w.AddContact(north, "Ann", "Lee", "Acme");
                Assert.Equal(1, repo.ContactCount(north.Guid));
                // Deleting Support marks its subtree instead of removing rows: North is still
                // found by Guid with IsDeleted set, and Ann, filed only in North, is reported
                // deleted too.
                Assert.Equal(RetCode.True, repo.Delete(support.Guid));
                Assert.True(repo.GetByGuid(north.Guid).IsDeleted);
                Assert.Equal(RetCode.True, new ContactRepository(w.Db).IsContactDeleted(contact.Guid));
            }
        }

        [Fact]
        public void CategoryTreeRefusesAFolderBelowTheDepthLimit()
        {
            using (var w = new WccDb())
            {
                ContactCategory parent = null;
                // Twenty nested levels, L1 to L20, are accepted below the root, and the
                // twenty-first is refused with InvalidDepthValue.
                for (int depth = 1; depth <= 20; depth++)
                {
                    parent = w.AddCategory("L" + depth, parent);
                }
                Assert.Equal(RetCode.ErrorCategory_InvalidDepthValue, new CategoryRepository(w.Db).InsertTo(parent, new ContactCategory("L21")));
            }
        }

        [Fact]
        public void AccountSeesOnlyFoldersItOrItsGroupMayRead()
        {
            using (var w = new WccDb())
            {
                w.Register(5);
                var accounts = new AccountRepository(w.Db);
                Guid bob, team;
                accounts.AddAccount("bob", "secret1", new clsUpdateAccountInfo(), out bob);
                accounts.AddGroup("Team", null, out team);
                accounts.AddAccountIntoGroup(w.Admin, bob, team);
                var sales = w.AddCategory("Sales");
                var hr = w.AddCategory("HR");

                var repo = new PermissionRepository(w.Db);
                // bob reaches Sales only through the group with CardRead, and HR only through his
                // own CardWrite grant.
                Assert.Equal(RetCode.True, repo.SetGroupPermission(w.Admin, team, sales.Guid, WCCPermissionType.CardRead));
                Assert.Equal(RetCode.True, repo.SetAccountPermission(w.Admin, bob, hr.Guid, WCCPermissionType.CardWrite));

                Assert.Equal(RetCode.True, repo.CheckIfAccountHasPermission(bob, sales.Guid, WCCPermissionType.CardRead));
                // CardRead does not cover CardModify, while CardWrite on HR does, going by these
                // two checks.
                Assert.NotEqual(RetCode.True, repo.CheckIfAccountHasPermission(bob, sales.Guid, WCCPermissionType.CardModify));
                Assert.Equal(RetCode.True, repo.CheckIfAccountHasPermission(bob, hr.Guid, WCCPermissionType.CardModify));
                // Folders from group and account grants are merged, and sorting by name makes the
                // comparison independent of the repository's order.
                Assert.Equal(new[] { "HR", "Sales" }, repo.GetCategoriesOfAccount(bob).Select(c => c.CategoryName).OrderBy(n => n).ToArray());

                // Removing bob's own grant on HR leaves the group's grant on Sales in place.
                Assert.Equal(RetCode.True, repo.RemoveAccountPermissionOfCategory(bob, hr.Guid));
                Assert.Equal(new[] { "Sales" }, repo.GetCategoriesOfAccount(bob).Select(c => c.CategoryName).ToArray());
            }
        }

        [Fact]
        public void ContactKeepsItsFieldsAndImagesAndRefusesAStaleUpdate()
        {
            using (var w = new WccDb())
            {
                var repo = new ContactRepository(w.Db);
                var contact = w.AddContact(w.AddCategory("Sales"), "Ann", "Lee", "Acme");
                Assert.Equal("Acme", contact.Companies.Single().Name);
                // The RowVersion from before the update is kept so a stale write can be replayed
                // later.
                var stale = contact.RowVersion;

                contact.Phones.Add(new WCStringField(WCCContactFieldType.Phone) { Label = "_$<work>$_", Value = "0212345678" });
                Assert.Equal(RetCode.True, repo.Update(contact));
                repo.SaveChanges();
                Assert.Equal("0212345678", repo.GetByGuid(contact.Guid).Phones.Single().Value);
                // The new phone also appears in the aid record from GetContactAidByGuid, so Update
                // keeps that record in step with the field list.
                Assert.Equal("0212345678", repo.GetContactAidByGuid(contact.Guid).Phone);

                // Putting back the pre-update RowVersion makes Update answer
                // ErrorOptimisticLocking instead of overwriting.
                contact.RowVersion = stale;
                Assert.Equal(RetCode.ErrorOptimisticLocking, repo.Update(contact));

                var image = repo.CreateImage(contact.Guid, WCCContactImageType.FrontCard, new Bitmap(800, 500));
                // A second FrontCard image for the same contact replaces the first: after saving,
                // the first is marked deleted and only the second is listed.
                var second = repo.CreateImage(contact.Guid, WCCContactImageType.FrontCard, new Bitmap(400, 250));
                repo.SaveChanges();
                Assert.Equal(RetCode.True, repo.IsImageDeleted(image.Guid));
                Assert.Equal(second.Guid, repo.GetContactImageInfos(contact.Guid).Single().Guid);
                using (var thumb = repo.LoadImage(second.Guid, WCCContactImageSubType.Thumbnail))
                using (var original = repo.LoadImage(second.Guid, WCCContactImageSubType.Original))
                {
                    // The second image is 400 pixels wide; its thumbnail comes back 320 wide while
                    // the original keeps 400, so only thumbnails are scaled.
                    Assert.Equal(320, thumb.Width);
                    Assert.Equal(400, original.Width);
                }
            }
        }

        [Fact]
        public void KeywordSearchFindsContactsAndPagesThem()
        {
            using (var w = new WccDb())
            {
                var sales = w.AddCategory("Sales");
                w.AddContact(sales, "Ann", "Lee", "Acme");
                w.AddContact(sales, "Bob", "Wu", "Acme");
                w.AddContact(sales, "Cid", "Ng", "Other");
                var repo = new ContactListRepository(w.Db);

                // Sorted by first name, the Acme matches are Ann then Bob, so getting Bob from
                // page 2 at one per page shows that pages count from 1.
                var page = new WCContactSummaryPageInfo { Page = 2, PerPage = 1 };
                var found = repo.GetByKeywordsOfCategory(w.Admin, "Acme", null, new WCContactSummaryOrder { OrderBy = WCContactSummaryFieldType.FirstName }, page);

                // Total is written back into the page object passed in and counts all matches, 2,
                // not just the rows on the page.
                Assert.Equal(2, page.Total);
                Assert.Equal("Bob", found.Single().FirstName);
                // Cid matches no keyword but is filed in Sales, so the category listing returns
                // all three contacts.
                Assert.Equal(3, repo.GetByCategoryGuid(w.Admin, sales.Guid).Count);
            }
        }

        [Fact]
        public void DeletedContactIsRestoredOrPurged()
        {
            using (var w = new WccDb())
            {
                var repo = new ContactRepository(w.Db);
                var sales = w.AddCategory("Sales");
                var ann = w.AddContact(sales, "Ann", "Lee", "Acme");
                var bob = w.AddContact(sales, "Bob", "Wu", "Acme");

                // A RowVersion that does not match is refused; the real one deletes Ann, and the
                // overload without a version deletes Bob.
                Assert.Equal(RetCode.ErrorOptimisticLocking, repo.Delete(ann.Guid, "stale"));
                Assert.Equal(RetCode.True, repo.Delete(ann.Guid, ann.RowVersion));
                Assert.Equal(RetCode.True, repo.Delete(bob.Guid));
                repo.SaveChanges();
                // A second delete of a contact already marked gives ErrorDataHasBeenDeleted.
                Assert.Equal(RetCode.ErrorDataHasBeenDeleted, repo.Delete(ann.Guid));
                Assert.Equal(2, new ContactListRepository(w.Db).GetByDeleted(w.Admin).Count);

                // Restore clears Ann's deleted state, so IsContactDeleted answers False, while
                // CompleteDeleteContact removes Bob entirely, so the same call answers
                // ErrorDataNotFound.
                Assert.Equal(RetCode.True, repo.Restore(ann.Guid));
                Assert.Equal(RetCode.True, repo.CompleteDeleteContact(bob.Guid));
                repo.SaveChanges();
                Assert.Equal(RetCode.False, repo.IsContactDeleted(ann.Guid));
                Assert.Equal(RetCode.ErrorDataNotFound, repo.IsContactDeleted(bob.Guid));
            }
        }

        [Fact]
        public void FavouriteAndUsualFoldersAreKeptPerAccount()
        {
            using (var w = new WccDb())
            {
                var sales = w.AddCategory("Sales");
                w.AddContact(sales, "Ann", "Lee", "Acme");
                var fav = new FavoriteCategoryV11Repository(w.Db);
                var usual = new UsualCategoryRepository(w.Db);
                Guid favGuid, usualGuid;

                Assert.Equal(RetCode.True, fav.Create(w.Admin, sales.Guid, out favGuid));
                Assert.True(fav.IsExistByCategoryGuid(w.Admin, sales.Guid));
                Assert.Equal(RetCode.True, usual.Add(w.Admin, sales.Guid, out usualGuid));
                var listed = usual.GetList(w.Admin).Single();
                Assert.Equal(sales.Guid, listed.CategoryGuid);
                int count;
                // The count is looked up by the usual-folder Guid from Add, not by the category
                // Guid, and it counts Ann in Sales as 1.
                Assert.Equal(RetCode.True, new CategoryRepository(w.Db).ContactCountByUsualCategory(w.Admin, usualGuid, out count));
                Assert.Equal(1, count);

                // Delete takes the favourite's own Guid from Create, not the category's.
                Assert.Equal(RetCode.True, fav.Delete(favGuid));
                Assert.False(fav.IsExistByCategoryGuid(w.Admin, sales.Guid));
            }
        }

        [Fact]
        public void SettingsCustomFieldsLogAndLockAreStored()
        {
            using (var w = new WccDb())
            {
                var info = new DbInfoRepository(w.Db);
                info.ClientConfigure = new WCDatabase.DataModels.DbInfo.GlobalClientConfigure { AllowedOfflineHours = 12, UploadTimeInterval = 30 };
                // The value is read back through a new repository instance, so it must have been
                // stored and not only held in info.
                Assert.Equal(12, new DbInfoRepository(w.Db).ClientConfigure.AllowedOfflineHours);
                // 16 is the expected CustomFieldMaxCount on a freshly seeded database.
                Assert.Equal(16, info.CustomFieldMaxCount);

                var fields = new CustomFieldRepository(w.Db);
                Assert.Equal(RetCode.True, fields.AddCustomField(new WCCCustomFieldSetting { FieldName = "Hobby" }));
                Assert.Equal("Hobby", fields.GetAllCustomFields().Single().FieldName);

                var log = new SystemLogRepository(w.Db);
                log.Log_Login(w.Admin, "admin");
                // SaveChanges is called before the entry is read back, as the contact tests do
                // before reading.
                log.SaveChanges();
                Assert.Equal(WCCSysLogActionType.Login, log.GetByAccount(w.Admin).Single().ActionType);

                var locks = new LockRepository(w.Db);
                WCLock held, other;
                Assert.True(locks.TryGetLock("import", out held));
                // A second TryGetLock on the same name fails while the first is held, and it
                // succeeds after ReleaseLock is given that held lock.
                Assert.False(locks.TryGetLock("import", out other));
                locks.ReleaseLock(held);
                Assert.True(locks.TryGetLock("import", out other));
            }
        }

        [Fact]
        public void EventSessionIsAppliedOnlyWhenClosed()
        {
            using (var w = new WccDb())
            {
                // The event store is created under this test's temporary folder before
                // EventTempStorePath is used for the upload.
                ContactRepository.CreateEventStoreFolder(w.Folder);
                var repo = new ContactRepository(w.Db);
                var ann = w.AddContact(w.AddCategory("Sales"), "Ann", "Lee", "Acme");
                var upload = Path.Combine(ContactRepository.EventTempStorePath, "photo.png");
                // The bitmap is disposed right after saving, so the file is closed before the
                // repository takes it over.
                using (var bmp = new Bitmap(640, 480)) bmp.Save(upload, ImageFormat.Png);

                Guid session, ev, img;
                Assert.Equal(RetCode.True, repo.EventAction_CreateSession(ann.Guid, out session));
                Assert.Equal(RetCode.True, repo.EventAction_CreateEvent(session, out ev));
                Assert.Equal(RetCode.True, repo.EventAction_UpdateText(session, ev, "met at the fair"));
                Assert.Equal(RetCode.True, repo.EventAction_AddImage(session, ev, upload, out img, "photo.png"));
                // Until the session closes, nothing from it shows in the contact's event fields.
                Assert.Empty(repo.GetEventFields(ann.Guid));

                // Closing applies the session: the text becomes an event field, the image is
                // stored where RelativePath points, and the upload is gone from the temporary
                // store.
                Assert.Equal(RetCode.True, repo.EventAction_CloseSession(session));
                var field = repo.GetEventFields(ann.Guid).Single();
                Assert.Equal("met at the fair", field.TextContent);
                var stored = repo.GetEventImage(img);
                Assert.True(File.Exists(stored.RelativePath));
                Assert.False(File.Exists(upload));
                // A closed session is no longer found, so a second close answers
                // ErrorItemNotFound.
                Assert.Equal(RetCode.ErrorItemNotFound, repo.EventAction_CloseSession(session));
            }
        }
    }
}
