/*
 * Exercises the category and contact endpoints through Api, each test on a freshly seeded database
 * and signed in as the admin unless it builds its own account. TopCategory and CreateContact are
 * shared with ImageEventAndFileTests. CreateContact runs the begin, upload and commit sequence,
 * where the token returned by begin ties the later two calls together. Updates and deletes are
 * first sent with the row version "stale" and then with the version from the last create or
 * update, showing each change is checked against the current version.
 */
using System;
using System.Linq;
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Category;
using WCWebService.Models.Contact;
using Xunit;

namespace Tests.WebService
{
    /// <summary>
    /// This suite shares the Database collection with the other suites, so no two of them set up
    /// data folders at the same time.
    /// </summary>
    [Collection("Database")]
    public class CategoryAndContactTests
    {
        /// <summary>A new public category at the top of the tree (under the system root).</summary>
        internal static WSGuid TopCategory(Api api, string name)
        {
            // Categories created directly under the system root appear at the top level of the
            // tree.
            var created = CreateCategory(api, new WSGuid(WCCSystemCategoryVal.RootGuid), name);
            // Desc becomes the assertion message, so a failed creation reports the service's own
            // description.
            Assert.True(created.Success, created.Desc);
            return created.Guid;
        }

        internal static WSCategoryOpResult CreateCategory(Api api, WSGuid parent, string name)
        {
            // op=CREATE in the query pairs with DoCreate, just as UPDATE pairs with DoUpdate and
            // DELETE with DoDelete further down.
            var request = new WSCategoryOpRequest { DoCreate = new WSCreateCategoryInfo { ParentGuid = parent, Name = name } };
            // Api's Post throws on any non-200 status, so the refusals these tests expect arrive
            // as 200 answers whose RetCode carries the reason.
            return api.Post<WSCategoryOpResult>("api/category/op_category?op=CREATE", request);
        }

        /// <summary>Creates a contact in the three steps of api/create and returns its entry.</summary>
        internal static WSEntryInfo CreateContact(Api api, WSGuid category, string firstName)
        {
            // The client chooses the contact's guid, passes it to begin and sets the same guid on
            // the uploaded contact.
            var contactGuid = new WSGuid(Guid.NewGuid());
            var begin = api.Post<WSTokenResult>("api/create/begin", new WSTokenRequest { ContactGuid = contactGuid, CategoryGuid = category });
            Assert.True(begin.Success, begin.Desc);
            var contact = new WSContact
            {
                Guid = contactGuid,
                CategoryGuid = category,
                CreatedTimeUTC = new WSDateTime(DateTime.UtcNow),
                Names = new[] { new WSNameField { FirstName = firstName, LastName = "Tester" } },
                Phones = new[] { new WSStringField { Label = "_$<work>$_", StrValue = "02-1234-5678" } },
            };
            // Upload attaches the information part to the creation named by begin's RequestToken.
            var upload = api.Post<WSResult>("api/create/upload", new WSUploadRequest { RequestToken = begin.RequestToken, Type = WSUploadType.Information, Contact = contact });
            Assert.True(upload.Success, upload.Desc);
            // Commit takes the token wrapped in a WSGuidRequest and returns the stored entry,
            // whose Guid and RowVersion later calls need.
            var commit = api.Post<WSUploadCommitResult>("api/create/commit", new WSGuidRequest { Guid = begin.RequestToken });
            Assert.True(commit.Success, commit.Desc);
            return commit.Contact;
        }

        // Job 3: category tree, create, update and delete, each row version checked.
        [Fact]
        public void CategoryIsCreatedUpdatedAndDeletedAgainstItsRowVersion()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                // Company is made first so that Clients has a parent other than the root.
                var top = TopCategory(api, "Company");
                var created = CreateCategory(api, top, "Clients");
                Assert.True(created.Success, created.Desc);
                // A second Clients under the same parent is refused with CATEGORY_DUPLICATE.
                Assert.Equal(WSRetCode.CATEGORY_DUPLICATE, CreateCategory(api, top, "Clients").RetCode);
                var tree = api.Get<WSCategoryTreeResult>("api/category/tree?type=PROD_CATEGORY");
                // The tree nests children: Company holds exactly one child, Clients.
                Assert.Equal("Clients", tree.Categories.Single(c => c.Name == "Company").Children.Single().Name);

                // "stale" matches no real row version, so the rename is refused with
                // CATEGORY_ROW_VERSION_INVALID.
                var stale = new WSCategoryOpRequest { DoUpdate = new WSUpdateCategoryInfo { Guid = created.Guid, Name = "Old", RowVersion = "stale", IgnoreMD5 = true } };
                Assert.Equal(WSRetCode.CATEGORY_ROW_VERSION_INVALID, api.Post<WSCategoryOpResult>("api/category/op_category?op=UPDATE", stale).RetCode);

                // The version returned at creation is accepted, and the result carries a new
                // RowVersion that the delete below must use.
                var update = new WSCategoryOpRequest { DoUpdate = new WSUpdateCategoryInfo { Guid = created.Guid, Name = "Partners", RowVersion = created.RowVersion, IgnoreMD5 = true } };
                var updated = api.Post<WSCategoryOpResult>("api/category/op_category?op=UPDATE", update);
                Assert.True(updated.Success, updated.Desc);
                Assert.Equal("Partners", updated.Name);

                // The flat public list includes the renamed category even though it sits below
                // Company.
                var list = api.Get<WSCategoryListResult>("api/category/list?type=CATE_TYPE_PUBLIC");
                Assert.Contains(list.Categories, c => c.Name == "Partners");

                // updated.RowVersion is used here because the update replaced created.RowVersion.
                var delete = new WSCategoryOpRequest { DoDelete = new WSDeleteCategoryInfo { Guid = created.Guid, RowVersion = updated.RowVersion, IgnoreMD5 = true } };
                Assert.True(api.Post<WSCategoryOpResult>("api/category/op_category?op=DELETE", delete).Success);
                Assert.DoesNotContain(api.Get<WSCategoryListResult>("api/category/list?type=CATE_TYPE_PUBLIC").Categories, c => c.Name == "Partners");
            }
        }

        [Fact]
        public void BadCategoryRequestsAreRefused()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                // FAVORITE is refused as a tree type, while PROD_CATEGORY was accepted in the
                // previous test.
                Assert.Equal(WSRetCode.INVALID_USER_REQUEST, api.Get<WSCategoryTreeResult>("api/category/tree?type=CATE_TYPE_FAVORITE").RetCode);
                // A parent guid that matches no category gives CATEGORY_CREATE_FAIL_NO_PARENT.
                Assert.Equal(WSRetCode.CATEGORY_CREATE_FAIL_NO_PARENT, CreateCategory(api, new WSGuid(Guid.NewGuid()), "Orphan").RetCode);
                // Value is set directly instead of through the Guid constructor, so the unparsable
                // string reaches the service as is.
                Assert.Equal(WSRetCode.GENERIC_INVALID_GUID_STRING, CreateCategory(api, new WSGuid { Value = "not-a-guid" }, "Bad").RetCode);
            }
        }

        // An account with rights only on its own root can't add to another category.
        [Fact]
        public void AccountWithoutPermissionCannotCreate()
        {
            using (Api.Database())
            {
                var admin = Api.Admin();
                var company = TopCategory(admin, "Company");
                // The admin creates both categories, and Guest becomes the new account's own root.
                var own = TopCategory(admin, "Guest").ToGuid();
                Guid guest;
                using (var db = new WCCDbContext())
                {
                    // The account is written straight through the database context, not through
                    // the API, with MyRootCategoryGuid pointing at Guest.
                    var account = new Account("guest", "guest-pass1") { MyRootCategoryGuid = own };
                    db.Set<Account>().Add(account);
                    db.SaveChanges();
                    guest = account.Guid;
                    var adminGuid = new AccountRepository(db).GetAdmin().Guid;
                    // The admin grants CardWrite on Guest only, with no grant on Company.
                    Assert.Equal(RetCode.True, new PermissionRepository(db).SetAccountPermission(adminGuid, guest, own, WCCPermissionType.CardWrite));
                    Guid link;
                    // A favourite link to the account's own root is created as well, and the
                    // returned link guid goes unused.
                    Assert.Equal(RetCode.True, new FavoriteCategoryV11Repository(db).Create(guest, own, out link));
                }
                var api = Api.SignedIn(guest, "guest");

                // A category create and a contact begin under Company are both refused, each
                // endpoint with its own code.
                Assert.Equal(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, CreateCategory(api, company, "Mine").RetCode);
                var begin = api.Post<WSTokenResult>("api/create/begin", new WSTokenRequest { ContactGuid = new WSGuid(Guid.NewGuid()), CategoryGuid = company });
                Assert.Equal(WSRetCode.NoWritePermissionToCategory, begin.RetCode);
            }
        }

        // Jobs 4 and 5: a contact made in three steps is fetched, listed, shows in the modified
        // lists (plain and paged by token), and is updated against its row version.
        [Fact]
        public void ContactIsCreatedFetchedAndUpdatedAgainstItsRowVersion()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                var category = TopCategory(api, "Contacts");
                var entry = CreateContact(api, category, "Alice");

                // FILL_OP_RESULT_DETAIL returns the full contact, whose Detail is edited and sent
                // back below.
                var data = api.Post<WSMultiContactResult>("api/contact/data?type=FILL_OP_RESULT_DETAIL", new WSMultiGuidRequest { GuidList = new[] { entry.Guid } });
                var detail = data.ResultSet.Single().Detail;
                Assert.Equal("Alice", detail.Names.Single().FirstName);

                // Pages are numbered from 1, and ten per page is enough for the single contact.
                var page = new WSPageInfo { NumPerPage = 10, PageNum = 1 };
                var list = api.Post<WSContactListResult>("api/contact/list", new WSContactListRequest { Guid = category, CategoryType = WSCategoryTypeEnum.PUBLIC, ContactType = WSContactResultType.FILL_OP_RESULT_INFO, PageInfo = page });
                // Both sides go through ToGuid, so the check compares guid values rather than
                // WSGuid objects.
                Assert.Equal(entry.Guid.ToGuid(), list.ResultSet.Single().Info.Guid.ToGuid());

                // Starting the window an hour back covers the contact created moments earlier.
                var modified = api.Post<WSModifiedResult>("api/contact/modified_list", new WSModifiedDataRequest { Guid = category, Type = WSCategoryTypeEnum.PUBLIC, Mode = WSModifiedDataRequestMode.FULL, DateRange = new WSContactDateRange { FromModifiedTimeUTC = new WSDateTime(DateTime.UtcNow.AddHours(-1)) } });
                Assert.Contains(modified.ResultSet, m => m.Guid.ToGuid() == entry.Guid.ToGuid());

                var paged = new WSPageModifiedDataRequest { Guid = category, Type = WSCategoryTypeEnum.PUBLIC, QueryType = WSPageModifiedDataType.CONTACT, PageNum = 1, NumPerPage = 10, DateRange = new WSContactDateRange { FromModifiedTimeUTC = new WSDateTime(DateTime.UtcNow.AddHours(-1)) } };
                // Paged reading takes three calls: begin returns a token, obtain fetches a page
                // under it, and end releases it.
                var token = api.Post<WSPageTokenResult>("api/contact/page_modified_list_begin", paged).Token;
                var page1 = api.Post<WSPageModifiedResult>("api/contact/page_modified_list_obtain", new WSPageTokenRequest { Token = token, PageNum = 1 });
                // TotalCount is 1 because only this contact changed in the category.
                Assert.Equal(1, page1.TotalCount);
                Assert.True(api.Post<WSResult>("api/contact/page_modified_list_end", token).Success);
                // After end, the same token is rejected with CLIENT_ERR_INVALID_TOKEN, which shows
                // that end discards the paging state.
                var ended = api.Post<WSPageModifiedResult>("api/contact/page_modified_list_obtain", new WSPageTokenRequest { Token = token, PageNum = 1 });
                Assert.Equal(WSRetCode.CLIENT_ERR_INVALID_TOKEN, ended.RetCode);

                // The fetched detail is edited in place and reused for both the refused update and
                // the accepted one.
                detail.Names[0].FirstName = "Alicia";
                var stale = new WSContactRequest { Guid = entry.Guid, DoUpdate = new WSUpdateContactInfo { Contact = detail, RowVersion = "stale" } };
                var refused = api.Post<WSMultiContactResult>("api/contact/multi_op?op=UPDATE", new WSMultiContactRequest { RequestSet = new[] { stale } });
                // multi_op answers with one RetCode for each request, so the stale version shows
                // up on its own entry.
                Assert.Equal(WSRetCode.DB_MODEL_ROW_VERSION_INVALID, refused.ResultSet.Single().RetCode);

                // entry.RowVersion from commit is still current, because the refused update
                // changed nothing.
                var update = new WSContactRequest { Guid = entry.Guid, DoUpdate = new WSUpdateContactInfo { Contact = detail, RowVersion = entry.RowVersion, ResultType = WSContactResultType.FILL_OP_RESULT_DETAIL } };
                var updated = api.Post<WSMultiContactResult>("api/contact/multi_op?op=UPDATE", new WSMultiContactRequest { RequestSet = new[] { update } });
                Assert.True(updated.ResultSet.Single().Success, updated.ResultSet.Single().Desc);
                Assert.Equal("Alicia", updated.ResultSet.Single().Detail.Names.Single().FirstName);
            }
        }

        [Fact]
        public void BadContactRequestsAreRefused()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                // A multi_op with no RequestSet is refused as a whole, with the code on the outer
                // result.
                Assert.Equal(WSRetCode.InvalidClientData, api.Post<WSMultiContactResult>("api/contact/multi_op?op=DELETE", new WSMultiContactRequest()).RetCode);
                // Committing a token that begin never issued fails.
                var commit = api.Post<WSUploadCommitResult>("api/create/commit", new WSGuidRequest { Guid = new WSGuid(Guid.NewGuid()) });
                Assert.False(commit.Success);
                // IgnoreRowVersion skips the version check, so the outcome depends only on the
                // guid, which matches no contact.
                var missing = new WSContactRequest { Guid = new WSGuid(Guid.NewGuid()), DoDelete = new WSDeleteContactInfo { IgnoreRowVersion = true } };
                var deleted = api.Post<WSMultiContactResult>("api/contact/multi_op?op=DELETE", new WSMultiContactRequest { RequestSet = new[] { missing } });
                Assert.Equal(WSRetCode.DB_CONTACT_NOT_FOUND, deleted.ResultSet.Single().RetCode);
            }
        }
    }
}
