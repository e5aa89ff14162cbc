/*
 * Tests the admin settings controllers through Browser. Code reads each action's outcome as a
 * RetCode from the errCode member, and the stored state is checked through later controller calls
 * or directly in WCCDbContext. Root supplies the public category tree's root for actions that need
 * a parent. The tests cover global settings, custom fields, the category tree, accounts and groups
 * within the licence limit, category permissions, the AD import check and progress, and a few
 * plain pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCRegModule.RegInfo;
using WorldCardCloud.Controllers;
using WorldCardCloud.Custom;
using WorldCardCloud.Helpers;
using WorldCardCloud.ViewModels;
using Xunit;

namespace Tests.Web
{
    /// <summary>The admin's settings pages (jobs 11 to 17).</summary>
    [Collection("Database")]
    public class SettingsTests
    {
        /// <summary>
        /// Settings actions report their outcome in errCode, and this helper unboxes it to RetCode.
        /// </summary>
        private static RetCode Code(ActionResult result)
        {
            return (RetCode)Browser.Json(result, "errCode");
        }

        private static Guid Root()
        {
            using (var db = new WCCDbContext())
            {
                return new CategoryRepository(db).GetRoot().Guid;
            }
        }

        [Fact]
        public void GlobalClientSettingsAreKept()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().SetGlobalSettings(
                    new GlobalSettingsViewModel { AutoReloginInterval = 3, AutoUploadContactsInterval = 2 })));

                // Reading the page back shows that the values were stored, not just accepted.
                var page = (PartialViewResult)admin.Open<SettingsController>().GlobalSettingsPage();
                var settings = (GlobalSettingsViewModel)page.Model;
                Assert.Equal(3, settings.AutoReloginInterval);
                Assert.Equal(2, settings.AutoUploadContactsInterval);
            }
        }

        [Fact]
        public void CustomFieldsAreAddedRenamedAndRemoved()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().SetCustomField(
                    new CustomFieldViewModel { CustomFieldName = "Hobby", CustomFieldIsRecog = true, CustomFieldRecogString = "hobby" })));
                // The new field is found by its title in the tree JSON. Its key is the GUID used
                // later to rename and remove it.
                var node = ((List<DynaTreeNodeViewModel>)((JsonResult)admin.Open<SettingsController>().GetAllCustomFieldsJSON()).Data).Single(n => n.title == "Hobby");

                // Passing the field's GUID makes SetCustomField rename the existing field rather
                // than add one, as the partial below reads Sport.
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().SetCustomField(
                    new CustomFieldViewModel { CustomFieldName = "Sport", CustomFieldGuidString = node.key.ToString() })));
                var partial = admin.Open<SettingsController>().GetCustomFieldsPartial(node.key.ToString(), true, "p");
                Assert.Equal("Sport", ((CustomFieldViewModel)partial.Model).CustomFieldName);

                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().RemoveCustomField(node.key.ToString())));
                // A value that is not a GUID is refused with PARAMETER_INVALID.
                Assert.Equal(RetCode.PARAMETER_INVALID, Code(admin.Open<SettingsController>().RemoveCustomField("not a guid")));
            }
        }

        [Fact]
        public void PublicCategoryTreeIsAdministered()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                string root = Root().ToString();
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().AddPubCate(new AddPubCategoryViewModel { CategoryName = "Sales", ParentCategoryGuidString = root })));
                // North is added without a parent GUID and still succeeds, and is then looked up
                // by name.
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().AddPubCate(new AddPubCategoryViewModel { CategoryName = "North" })));
                Guid sales, north;
                using (var db = new WCCDbContext())
                {
                    sales = db.ContactCategorySet.Single(c => c.CategoryName == "Sales").Guid;
                    north = db.ContactCategorySet.Single(c => c.CategoryName == "North").Guid;
                }

                // North is renamed East. Its GUID stays the same, so the later calls keep using
                // north.
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().EditPubCate(new EditPubCategoryViewModel { CategoryGuidString = north.ToString(), CategoryName = "East" })));
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().MoveCate(north.ToString(), sales.ToString())));
                using (var db = new WCCDbContext())
                {
                    var repo = new CategoryRepository(db);
                    // After the move, North's parent is Sales.
                    Assert.Equal(sales, repo.GetParent(repo.GetByGuid(north)).Guid);
                }
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().RemoveOneCate(north.ToString())));
                // An unparseable GUID is refused with INVALID_INPUT_PARAM.
                Assert.Equal(RetCode.INVALID_INPUT_PARAM, Code(admin.Open<SettingsController>().EditPubCate(new EditPubCategoryViewModel { CategoryGuidString = "x", CategoryName = "y" })));
            }
        }

        // Accounts beyond the licence's count are refused; with a licence the test sets itself,
        // an account is made with its root category and group, and edited.
        [Fact]
        public void AccountsAndGroupsAreAdministeredWithinTheLicenceLimit()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().AddGroup(new AddGroupViewModel { GroupName = "Team", GroupDescription = "d" })));
                Guid team;
                using (var db = new WCCDbContext())
                {
                    team = db.AccountGroupSet.Single(g => g.GroupName == "Team").Guid;
                }
                var account = new AddAccountViewModel
                {
                    AccountName = "alice", AccountPW = "secret1", AccountPWConfirm = "secret1", AccountEMail = "a@example.com",
                    IsMyFavoriteEnabled = true, GroupGuidString = team.ToString(), RootCateGuidString = Root().ToString()
                };
                // Under the registration in force at the start, adding even one account is refused
                // with ADD_ACCT_EXCEED_LIMIT.
                Assert.Equal(RetCode.ADD_ACCT_EXCEED_LIMIT, Code(admin.Open<SettingsController>().AddAccount(account)));

                Assert.NotNull(WCCRegHelper.Current);
                using (var db = new WCCDbContext())
                {
                    // A web registration allowing five accounts is written as the database's
                    // registration string, and the following AddAccount calls run under it.
                    new DbInfoRepository(db).RegDbInfoString = RegInfoChooser.ConvertToDbInfo(new RegInfoWebAPI { Accounts = 5 });
                }
                account.AccountPWConfirm = "other1";
                // A mismatched confirmation is refused with FAILED_PAWD_NOT_CONFIRMED.
                Assert.Equal(RetCode.FAILED_PAWD_NOT_CONFIRMED, Code(admin.Open<SettingsController>().AddAccount(account)));
                account.AccountPWConfirm = "secret1";
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().AddAccount(account)));

                Guid alice;
                using (var db = new WCCDbContext())
                {
                    var repo = new AccountRepository(db);
                    alice = repo.GetAccountByName("alice").Guid;
                    Assert.Contains(repo.GetAllAccountsByGroup(team), a => a.Guid == alice);
                }
                var grid = (JsonResult)admin.Open<BaseController>().ANG_JQG__GetAcctsJSON(team.ToString(), 1, 10, "JQF_AngName", "asc");
                Assert.Contains("\"alice\"", JsonConvert.SerializeObject(grid.Data));
                var login = new Browser().Open<AuthorizeController>();
                // The new account can sign in, and a redirect is the success answer.
                Assert.IsType<RedirectToRouteResult>(login.Login(new LoginModel { UserName = "alice", Password = "secret1" }, null));
                // A Normal-role account calls the admin's e-mail edit, and the admin's e-mail must
                // stay unchanged.
                new Browser().SignIn(alice, "alice", AccountRoles.Normal).Open<MainController>().EditAdminEmailMethod(new EditAccountViewModel { AccountEMail = "alice@example.com" });
                using (var db = new WCCDbContext())
                {
                    Assert.NotEqual("alice@example.com", new AccountRepository(db).GetAdmin().Email);
                }

                var edit = new EditAccountViewModel { AccountGuid = alice, AccountEMail = "b@example.com", IsResetPassword = true, AccountPW = "secret2", AccountPWConfirm = "secret3" };
                // On edit, a mismatched password confirmation gives PAWD_NOT_CONFIRMED, a
                // different code from the one AddAccount uses.
                Assert.Equal(RetCode.PAWD_NOT_CONFIRMED, Code(admin.Open<SettingsController>().EditAccount(edit)));
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().RemoveAccounts(new[] { alice })));
                admin.Open<SettingsController>().AddGroup(new AddGroupViewModel { GroupName = "Crew" });
                Guid crew;
                using (var db = new WCCDbContext())
                {
                    crew = db.AccountGroupSet.Single(g => g.GroupName == "Crew").Guid;
                }
                // Renaming Crew to Team, the name of an existing group, is refused with
                // ErrorGroupExisted.
                Assert.Equal(RetCode.ErrorGroupExisted, Code(admin.Open<SettingsController>().EditGroup(new EditGroupViewModel { GroupGuid = crew, GroupName = "Team" })));
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().RemoveGroups(new[] { team })));
            }
        }

        // A category's permissions for a group: set on the category, read back for the group.
        [Fact]
        public void CategoryPermissionsAreSetForAGroup()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                admin.Open<SettingsController>().AddGroup(new AddGroupViewModel { GroupName = "Readers" });
                admin.Open<SettingsController>().AddPubCate(new AddPubCategoryViewModel { CategoryName = "Shared" });
                Guid readers, shared;
                using (var db = new WCCDbContext())
                {
                    readers = db.AccountGroupSet.Single(g => g.GroupName == "Readers").Guid;
                    shared = db.ContactCategorySet.Single(c => c.CategoryName == "Shared").Guid;
                }

                // Only read permission is set, so the read-back shows read as true and write as
                // false.
                Assert.Equal(RetCode.SUCCESS, Code(admin.Open<SettingsController>().SetPerm(new PermissionViewModel
                {
                    NodeGuidType = DynaTreeNodeType.GROUP_NODE, ANGGuidString = readers.ToString(), CategoryGuidString = shared.ToString(),
                    bSetPermValue = true, HasCardReadPerm = true
                })));

                var perm = (PermissionViewModel)admin.Open<SettingsController>().GetPermPartial(DynaTreeNodeType.GROUP_NODE, readers.ToString(), shared.ToString(), true, "p").Model;
                Assert.True(perm.HasCardReadPerm);
                Assert.False(perm.HasCardWritePerm);
                // Lists the categories on which the group has permissions, and Shared must be
                // among them.
                var cates = (IEnumerable<Guid>)((JsonResult)admin.Open<SettingsController>().GetPermStatusOfCatesByANG(readers.ToString(), DynaTreeNodeType.GROUP_NODE)).Data;
                Assert.Contains(shared, cates);
            }
        }

        // The AD import hands its work to the job service and counts the directory's accounts
        // against the licence: with the refusing licence it never starts; with no task queued
        // the progress reads finished, and with one queued it reads running.
        [Fact]
        public void AdImportIsCheckedBeforeItStarts()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                // The check's code depends on what the test machine can reach, so any of three
                // refusals is accepted.
                var check = admin.Open<SettingsController>().ImportADCheck(new ImportADAccountViewModel { ADHost = "127.0.0.1", LDAP_Port = 389 });
                Assert.Contains(Code(check), new[] { RetCode.AD_IMPORT_SERVICE_UNAVAILABLE, RetCode.INVALID_INPUT_PARAM, RetCode.EXCEED_LIMIT });

                var progress = admin.Open<SettingsController>().ImportADAccountsProgress();
                // With no task token stored, progress reads finished with a total of zero.
                Assert.Equal(ADServerRepository.ImportRetCode.AD_IMPORT_FINISHED, Browser.Json(progress, "status"));
                Assert.Equal(0, Browser.Json(progress, "total"));

                // A local listener answers a single request, since GetContextAsync is awaited
                // once, with a JSON success body. Disposing it at the end of the block stops it.
                using (var jobService = new System.Net.HttpListener())
                {
                    jobService.Prefixes.Add("http://localhost:38360/");
                    jobService.Start();
                    jobService.GetContextAsync().ContinueWith(request =>
                    {
                        using (var writer = new System.IO.StreamWriter(request.Result.Response.OutputStream))
                        {
                            request.Result.Response.ContentType = "application/json";
                            writer.Write("{\"Success\":true,\"QueueStatus\":0}");
                        }
                    });
                    // Storing a task token makes an import look queued, so the next progress call
                    // is expected to ask the listener.
                    using (var db = new WCCDbContext())
                        new DbInfoRepository(db).ADImportTaskToken = "queued";

                    progress = admin.Open<SettingsController>().ImportADAccountsProgress();
                    Assert.NotEqual(ADServerRepository.ImportRetCode.AD_IMPORT_FINISHED, Browser.Json(progress, "status"));
                }
            }
        }

        [Fact]
        public void MaintenanceAndErrorPagesAnswer()
        {
            using (Browser.Database())
            {
                Assert.IsType<ViewResult>(Browser.Admin().Open<SettingsController>().TestPage());
                // The error page answers an anonymous browser with the view named Error.
                Assert.Equal("Error", ((ViewResult)new Browser().Open<ErrorController>().ServerError()).ViewName);
                // Markdown wraps the bold text in a paragraph and ends it with a newline.
                Assert.Equal("<p><strong>card</strong></p>\n", BranoVik.Web.MarkdownHelper.Markdown("**card**").ToHtmlString());
            }
        }
    }
}
