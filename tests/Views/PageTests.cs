/*
 * Renders the site's pages and dialogs through the Razor view helper, with a database and the
 * admin's session opened by the test browser helpers. Render gets a controller from a browser,
 * runs one action on it, and renders the view result that action returns. The view therefore sees
 * the ViewData the action prepared, and the assertions look for field names, element ids or URLs
 * in the markup. The tests build what the dialogs need first: a category from the card tests'
 * helper, a group added through the settings controller, and a card saved through the edit
 * controller. Their Guids are then passed to the actions that display them.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using WCDatabase.Models;
using WorldCardCloud.Controllers;
using WorldCardCloud.ViewModels;
using Tests.Web;
using Xunit;

namespace Tests.Views
{
    /// <summary>
    /// Every view an action of 018 returns is found and renders with what its action prepares,
    /// behind the licence check (the admin signed in by the test); each test finds the fields or
    /// calls the page posts.
    /// </summary>
    [Collection("Database")]
    public class PageTests
    {
        private static string Render<T>(Browser browser, string action, Func<T, ActionResult> run) where T : Controller, new()
        {
            // The controller comes from the browser's Open, and the action runs on that same
            // controller, so its ControllerContext is the one used to find and render the view.
            var controller = browser.Open<T>(true);
            // The action name is passed because a result with no view name is looked up under the
            // action's name.
            return SiteViews.Render(controller, action, run(controller));
        }

        [Fact]
        public void PagesRenderInTheLayout()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                // This main page is rendered with its layout, so the assertions below cover both:
                // the anti-forgery token, the grid script and the JS string URL.
                var main = Render<MainController>(admin, "NormalMain", c => c.NormalMain());
                Assert.Contains("__RequestVerificationToken", main);
                Assert.Contains("/Scripts/jqGrid/jquery.jqGrid.min.js", main);
                Assert.Contains("/Base/GetJSStrings", main);
                Assert.Contains("id=\"tabSettings\"", main);
                Assert.Contains("/Main/EditAdminEmailDialog", main);
                // The admin page is identified only by its root element id.
                Assert.Contains("id=\"adminMain\"", Render<MainController>(admin, "AdminMain", c => c.AdminMain()));
                Assert.Contains("id=\"contactEditPage\"", Render<ContactEditController>(admin, "Index", c => c.Index()));

                var bin = Render<RecycleBinController>(admin, "Index", c => c.Index());
                Assert.Contains("name=\"Keywords\"", bin);
                // The recycle bin's select must render with the option whose value is 3
                // preselected.
                Assert.Contains("<option selected=\"selected\" value=\"3\">", bin);
                Assert.Contains("/RecycleBin/GetByDeleted", bin);

                Assert.Contains("/Settings/GlobalSettingsPage", Render<SettingsController>(admin, "Index", c => c.Index()));
                Assert.Contains("/Settings/GetAllCustomFieldsJSON", Render<SettingsController>(admin, "CustomFieldPage", c => c.CustomFieldPage()));
                Assert.Contains("/Settings/ANG_DNT__GetAcctsNGrpsJSON", Render<SettingsController>(admin, "PermissionPage", c => c.PermissionPage()));
                Assert.Contains("/Settings/CATE_DNT__GetTreeUnderSpecifiedPublicCategory", Render<SettingsController>(admin, "CategoryPage", c => c.CategoryPage()));
                Assert.Contains("/Settings/ANG_JQG__GetAcctsJSON", Render<SettingsController>(admin, "AccountNGroupPage", c => c.AccountNGroupPage()));
                Assert.Contains("id=\"testPage\"", Render<SettingsController>(admin, "TestPage", c => c.TestPage()));
                // The server error page only needs to render a heading.
                Assert.Contains("<h1>", Render<ErrorController>(admin, "ServerError", c => c.ServerError()));
                // NotSupport and Login are rendered with a new Browser rather than the admin's, so
                // they render without the signed-in admin.
                Assert.Contains("id=\"notSupport\"", Render<AuthorizeController>(new Browser(), "NotSupport", c => c.NotSupport()));
                Assert.Contains("name=\"Password\"", Render<AuthorizeController>(new Browser(), "Login", c => c.Login()));
            }
        }

        [Fact]
        public void BrowsingAndSettingsDialogsRender()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                // The category created here supplies the Guid that the category and permission
                // dialogs below display.
                Guid category = CardTests.Category(admin, "Clients");
                Assert.Contains("name=\"AccountPWCurrent\"", Render<BaseController>(admin, "UpdateAccountInfoDialog", c => c.UpdateAccountInfoDialog()));
                Assert.Contains("name=\"AccountEMail\"", Render<MainController>(admin, "EditAdminEmailDialog", c => c.EditAdminEmailDialog()));
                Assert.Contains("/MyCard/GetFavoriteCategories", Render<MyCardController>(admin, "Index", c => c.Index()));
                var publicCard = Render<PublicCardController>(admin, "Index", c => c.Index());
                Assert.Contains("/PublicCard/GetPublicContacts", publicCard);
                Assert.Contains("/Contact/DelContact", publicCard);
                Assert.Contains("/PublicCard/AddFavoriteCategoryMethod", Render<PublicCardController>(admin, "AddFavoriteCategoryDialog", c => c.AddFavoriteCategoryDialog()));
                Assert.Contains("/PublicCard/RemoveFavoriteCategoryMethod", Render<PublicCardController>(admin, "RemoveFavoriteCategoryDialog", c => c.RemoveFavoriteCategoryDialog()));
                // The create dialog carries the parent category's Guid in a hidden ParentGuid
                // field.
                Assert.Contains("name=\"ParentGuid\" type=\"hidden\" value=\"" + category, Render<PublicCardController>(admin, "CreateCategoryDialog", c => c.CreateCategoryDialog(category, false)));
                // The update dialog shows the category's current name.
                Assert.Contains("value=\"Clients\"", Render<PublicCardController>(admin, "UpdateCategoryDialog", c => c.UpdateCategoryDialog(category)));
                Assert.Contains("name=\"MD5\"", Render<PublicCardController>(admin, "DeleteCategoryDialog", c => c.DeleteCategoryDialog(category)));
                Assert.Contains("/RecycleBin/RestoreTo", Render<RecycleBinController>(admin, "RestoreToDlg", c => c.RestoreToDlg()));
                // The search page is rendered with a null argument.
                Assert.Contains("/Search/GetByKeywordsOfMyCard", Render<SearchController>(admin, "Index", c => c.Index(null)));
                var advanced = Render<SearchController>(admin, "AdvancedSearch", c => c.AdvancedSearch());
                Assert.Contains("name=\"advSearch.FieldType1\"", advanced);
                Assert.Contains("name=\"advSearch.IsCreateTime\"", advanced);

                Assert.Contains("name=\"AutoReloginInterval\"", Render<SettingsController>(admin, "GlobalSettingsPage", c => c.GlobalSettingsPage()));
                // The custom field partial is rendered with an empty first argument; only its
                // recognition-language field is checked.
                Assert.Contains("name=\"CustomFieldRecogLang\"", Render<SettingsController>(admin, "GetCustomFieldsPartial", c => c.GetCustomFieldsPartial("", true, "cf")));
                // The permission partial is built for the admin's own account node and the new
                // category, both passed as Guid strings.
                Assert.Contains("name=\"HasCardWritePerm\"", Render<SettingsController>(admin, "GetPermPartial",
                    c => c.GetPermPartial(DynaTreeNodeType.ACCOUNT_NODE, admin.User.AccountGuid.ToString(), category.ToString(), true, "perm")));
                // A Guid that does not parse leaves the permission partial without a model: no form.
                Assert.DoesNotContain("<form", Render<SettingsController>(admin, "GetPermPartial",
                    c => c.GetPermPartial(DynaTreeNodeType.ACCOUNT_NODE, "x", category.ToString(), true, "perm")));
                Assert.Contains("name=\"ParentCategoryGuidString\"", Render<SettingsController>(admin, "AddPubCateDialog", c => c.AddPubCateDialog(category.ToString())));
                Assert.Contains("value=\"Clients\"", Render<SettingsController>(admin, "EditPubCateDialog", c => c.EditPubCateDialog(category.ToString())));
                Assert.Contains("name=\"GroupName\"", Render<SettingsController>(admin, "AddGroupDialog", c => c.AddGroupDialog()));
                // A group is added first so that the group dialogs have a real Guid. GetAllGroups
                // returns a JsonResult whose Data is the tree nodes, and the group's Guid is read
                // from the key of the node titled "Sales".
                admin.Open<SettingsController>().AddGroup(new AddGroupViewModel { GroupName = "Sales" });
                var groups = (System.Collections.Generic.IEnumerable<DynaTreeNodeViewModel>)((JsonResult)admin.Open<SettingsController>().GetAllGroups()).Data;
                Guid group = groups.First(g => g.title == "Sales").key;
                Assert.Contains("value=\"Sales\"", Render<SettingsController>(admin, "EditGroupDialog", c => c.EditGroupDialog(group)));
                Assert.Contains("name=\"AccountPWConfirm\"", Render<SettingsController>(admin, "AddAccountDialog", c => c.AddAccountDialog(group.ToString())));
                // The account dialog is opened for the admin's own account.
                Assert.Contains("name=\"IsClearOriRootCatePerm\"", Render<SettingsController>(admin, "EditAccountDialog", c => c.EditAccountDialog(admin.User.AccountGuid)));
                Assert.Contains("name=\"LDAP_BaseDN\"", Render<SettingsController>(admin, "ImportADAccountDialog", c => c.ImportADAccountDialog()));
                // Only the presence of ImportADAccountsSelected in the markup is checked, not any
                // accounts listed from the host and port given.
                Assert.Contains("ImportADAccountsSelected", Render<SettingsController>(admin, "ImportADSelectDialog",
                    c => c.ImportADSelectDialog(new ImportADAccountViewModel { ADHost = "127.0.0.1", LDAP_Port = 389 })));
            }
        }

        [Fact]
        public void CardViewsAndEditRowsRender()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid category = CardTests.Category(admin, "Clients");
                // AddNew for the category, opened from the public card page, returns a view whose
                // model is kept so it can be filled in and submitted below.
                var added = admin.Open<ContactEditController>(true).AddNew(category, (int)SourcePage.PublicCard);
                var vm = (ContactViewModel)added.Model;
                // AddNew's result is rendered on a second controller from the same browser, under
                // the view name "AddNew".
                var edit = SiteViews.Render(admin.Open<ContactEditController>(true), "AddNew", added);
                // The new card's first public category is the one it was added to, and the event
                // token is carried in a hidden field.
                Assert.Contains("name=\"PublicCategories.Categories[0].Guid\" value=\"" + category, edit);
                Assert.Contains("name=\"EventToken\" type=\"hidden\" value=\"" + vm.EventToken, edit);

                vm.Names.Add(new ContactNameField { FirstName = "Ann", LastName = "Lee" });
                vm.Addresses.Add(new ContactAddressField { Street = "1 Main St", City = "Springfield" });
                // After a name and an address are added to the model, SubmitEdit saves it, and the
                // new card's Guid is read from the JSON reply's savedContactGuid.
                Guid card = (Guid)Browser.Json(admin.Open<ContactEditController>().SubmitEdit(vm), "savedContactGuid");
                // The saved card's view page shows the first name and links to the event list.
                var view = Render<ContactViewController>(admin, "Index", c => c.Index(card.ToString(), (int)SourcePage.PublicCard));
                Assert.Contains("value='Ann", view);
                Assert.Contains("/ContactView/GetContactEventDetailedList", view);
                // The edit page fills the name and address fields from the stored card.
                var editCard = Render<ContactEditController>(admin, "Edit", c => c.Edit(card.ToString(), (int)SourcePage.PublicCard));
                Assert.Contains("data-field=\"FirstName\" name=\"FirstName\" placeholder=\"FirstName\" value=\"Ann\"", editCard);
                Assert.Contains("value=\"1 Main St\"", editCard);

                // The name and address dialogs take their field as a JSON string, so these two
                // strings stand in for fields of a card.
                string name = "{\"FirstName\":\"Ann\",\"LastName\":\"Lee\"}", address = "{\"Street\":\"1 Main St\",\"City\":\"Springfield\",\"CountryCode\":\"US\"}";
                Assert.Contains("value='Lee'", Render<ContactViewController>(admin, "ShowNameDialog", c => c.ShowNameDialog(name)));
                Assert.Contains("value='Springfield'", Render<ContactViewController>(admin, "ShowAddressDialog", c => c.ShowAddressDialog(address)));
                Assert.Contains("name=\"PhoneticLastName\"", Render<ContactEditController>(admin, "EditNameDialog", c => c.EditNameDialog(name)));
                Assert.Contains("name=\"FormatType\"", Render<ContactEditController>(admin, "EditAddressDialog", c => c.EditAddressDialog(address)));
                Assert.Contains("name=\"x2\"", Render<ContactEditController>(admin, "IdPhotoEditDialog", c => c.IdPhotoEditDialog()));
                // The event editor is opened with no first argument and the token from the new
                // card's model.
                var eventEdit = Render<ContactEditController>(admin, "EventEdit", c => c.EventEdit(null, vm.EventToken));
                Assert.Contains("fileType=image", eventEdit);
                Assert.Contains("/ContactEdit/SubmitEventEdit", eventEdit);

                Assert.Contains("data-field=\"PhoneticFirstName\"", Render<ContactEditController>(admin, "EditNameEntryRow", c => c.EditNameEntryRow()));
                Assert.Contains("data-field=\"JobTitle\"", Render<ContactEditController>(admin, "EditCompanyEntryRow", c => c.EditCompanyEntryRow()));
                // This value appears HTML-encoded in an attribute, where only '<' is escaped as
                // &lt; and '>' stays as it is, unlike the text checked at the nickname row.
                Assert.Contains("value=\"_$&lt;main>$_\"", Render<ContactEditController>(admin, "EditStringEntryRow", c => c.EditStringEntryRow(3)));
                Assert.Contains("data-field=\"Street\"", Render<ContactEditController>(admin, "EditAddressEntryRow", c => c.EditAddressEntryRow()));
                Assert.Contains("data-field=\"Service\"", Render<ContactEditController>(admin, "EditInstantMessageEntryRow", c => c.EditInstantMessageEntryRow()));
                Assert.Contains("type=\"date\"", Render<ContactEditController>(admin, "EditDateEntryRow", c => c.EditDateEntryRow()));
                Assert.Contains("_$&lt;nickname&gt;$_", Render<ContactEditController>(admin, "EditNickNameEntryRow", c => c.EditNickNameEntryRow()));
                Assert.Contains("data-field=\"CustomGuid\"", Render<ContactEditController>(admin, "EditCustomEntryRow", c => c.EditCustomEntryRow()));
            }
        }
    }
}
