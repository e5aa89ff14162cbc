/*
 * Drives the web app's card controllers as the admin through Browser, which opens controllers for
 * a user and unpacks JSON results. Category and Card build their data through the same controller
 * actions the pages use, so every test starts from cards saved by the web layer. RowVersion reads
 * a card's current concurrency token from the repository for the delete, restore and remove calls
 * that check it. Many actions take their card or category lists as JSON strings, which Cards
 * builds. Each test runs inside Browser.Database() and checks results through later controller
 * calls or directly in WCCDbContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.Repository;
using WorldCardCloud.Controllers;
using WorldCardCloud.ViewModels;
using Xunit;

namespace Tests.Web
{
    /// <summary>Browsing, viewing, editing, searching and deleting cards (jobs 3 to 10), as the admin.</summary>
    [Collection("Database")]
    public class CardTests
    {
        /// <summary>
        /// Reads one member of a JSON action result. The return type is object, so callers cast it
        /// to the type they expect.
        /// </summary>
        private static object Json(ActionResult result, string member)
        {
            return Browser.Json(result, member);
        }

        internal static Guid Category(Browser admin, string name)
        {
            // The root GUID is read in its own context, which is closed before the controller
            // runs.
            Guid root;
            using (var db = new WCCDbContext())
            {
                root = new CategoryRepository(db).GetRoot().Guid;
            }
            // A CREATE operation under the root. The result's "guid" member is the new category's
            // GUID.
            var result = admin.Open<PublicCardController>().SubmitCategoryMethod(new CategoryOperationViewModel
            {
                ParentGuid = root, Name = name, OpMode = (int)CategoryOperationMode.CREATE
            });
            Assert.True((bool)Json(result, "success"));
            return (Guid)Json(result, "guid");
        }

        /// <summary>A new card saved through the edit dialog (job 7's AddNew and SubmitEdit).</summary>
        private static Guid Card(Browser admin, Guid category, string firstName)
        {
            // AddNew prepares an empty edit model for the category and source page. SubmitEdit
            // saves it and reports the new card's GUID in savedContactGuid.
            var vm = (ContactViewModel)admin.Open<ContactEditController>().AddNew(category, (int)SourcePage.PublicCard).Model;
            vm.Names.Add(new ContactNameField { FirstName = firstName, LastName = "Lee" });
            var result = admin.Open<ContactEditController>().SubmitEdit(vm);
            Assert.True((bool)Json(result, "implStatus"));
            return (Guid)Json(result, "savedContactGuid");
        }

        /// <summary>
        /// Returns the card's current RowVersion so that a delete, restore or remove is not
        /// rejected as a conflict.
        /// </summary>
        private static string RowVersion(Guid card)
        {
            using (var db = new WCCDbContext())
            {
                return new ContactRepository(db).GetRowVersion(card);
            }
        }

        /// <summary>
        /// Card and category lists are passed to the controllers as a JSON array of GUIDs.
        /// </summary>
        private static string Cards(params Guid[] cards)
        {
            return JsonConvert.SerializeObject(cards);
        }

        [Fact]
        public void CardIsCreatedEditedAndEditConflictIsResolved()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid card = Card(admin, Category(admin, "Clients"), "Ann");

                // Both dialogs load the same version of the card before either one is saved.
                var first = (ContactViewModel)((PartialViewResult)admin.Open<ContactEditController>().Edit(card.ToString(), 1)).Model;
                var second = (ContactViewModel)((PartialViewResult)admin.Open<ContactEditController>().Edit(card.ToString(), 1)).Model;
                first.Names[0].FirstName = "Anna";
                Assert.True((bool)Json(admin.Open<ContactEditController>().SubmitEdit(first), "implStatus"));

                // The second dialog still holds the old RowVersion.
                second.Names[0].FirstName = "Annie";
                var conflict = admin.Open<ContactEditController>().SubmitEdit(second);
                Assert.False((bool)Json(conflict, "implStatus"));
                Assert.Equal(RetCode.Err_ContactConflict, Json(conflict, "repoRetCode"));

                // HandleContactEditConflict(true) runs on a new controller instance and still
                // applies the refused edit, so the card then reads Annie. The pending edit
                // therefore outlives the controller that refused it.
                Assert.True((bool)Json(admin.Open<ContactEditController>().HandleContactEditConflict(true), "implStatus"));
                var view = (ContactViewModel)((PartialViewResult)admin.Open<ContactViewController>().Index(card.ToString(), 1)).Model;
                Assert.Equal("Annie", view.Names[0].FirstName);
            }
        }

        [Fact]
        public void CardIsViewed()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid card = Card(admin, Category(admin, "Friends"), "Bob");

                var view = (ContactViewModel)((PartialViewResult)admin.Open<ContactViewController>().Index(card.ToString(), 1)).Model;
                Assert.Equal("Bob", view.Names[0].FirstName);
                Assert.Equal("Friends", view.PublicCategories.Categories[0].Name);
                // CheckContactExist gives its answer in bValid.
                Assert.True((bool)Json(admin.Open<BaseController>().CheckContactExist(card), "bValid"));
            }
        }

        // The ID photo is uploaded, cropped to a square, saved with the card and served at 128x128.
        [Fact]
        public void IdPhotoIsUploadedCroppedAndServed()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid card = Card(admin, Category(admin, "Photos"), "Ida");
                var vm = (ContactViewModel)((PartialViewResult)admin.Open<ContactEditController>().Edit(card.ToString(), 1)).Model;
                // Upload, crop and the submit with IdPhotoSaveState.Add run in this order as
                // separate calls, each on a new controller opened from the same admin.
                using (var bmp = new Bitmap(300, 200))
                using (var png = new MemoryStream())
                {
                    bmp.Save(png, ImageFormat.Png);
                    Assert.True((bool)Json(admin.Open<ContactEditController>(body: png.ToArray()).UploadFiles(), "result"));
                }
                Assert.True((bool)Json(admin.Open<ContactEditController>().CropIdPhoto(50, 0, 250, 200), "result"));
                vm.IdPhotoStateValue = (int)IdPhotoSaveState.Add;
                Assert.True((bool)Json(admin.Open<ContactEditController>().SubmitEdit(vm), "implStatus"));

                Guid photo;
                using (var db = new WCCDbContext())
                {
                    // The saved photo is looked up by type CardPhoto. Single fails if the card has
                    // none, or more than one.
                    photo = new ContactRepository(db).GetContactImageInfos(card).Single(i => i.ImageType == WCCContactImageType.CardPhoto).Guid;
                }
                // GetIdPhoto writes the picture to the response rather than returning it, and
                // admin.Served() gives back the bytes it wrote.
                admin.Open<BaseController>().GetIdPhoto(photo.ToString(), "1");
                using (var served = Image.FromStream(new MemoryStream(admin.Served())))
                {
                    Assert.Equal(new Size(128, 128), served.Size);
                }
            }
        }

        [Fact]
        public void EventsAreKeptWithTheCard()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid card = Card(admin, Category(admin, "Events"), "Eve");
                var vm = (ContactViewModel)((PartialViewResult)admin.Open<ContactEditController>().Edit(card.ToString(), 1)).Model;

                // EventEdit with a null GUID gives a new event model. The dialog's EventToken is
                // passed again with the edit, which ties the text update to this dialog.
                var ev = (ContactEventFieldViewModel)admin.Open<ContactEditController>().EventEdit(null, vm.EventToken).Model;
                var edit = new ContactEventEditViewModel
                {
                    EventGuid = ev.Guid, EventToken = vm.EventToken,
                    EventEditActions = new List<ContactEventEditActionViewModel> { new ContactEventEditActionViewModel { ActionType = ContactEventEditActionViewModel.UPDATE_TEXT, ActionValue = "met at the fair" } }
                };
                Assert.True((bool)Json(admin.Open<ContactEditController>().SubmitEventEdit(JsonConvert.SerializeObject(edit)), "result"));
                // The card is submitted after the event edit, and the brief list then shows
                // exactly one event on the card.
                Assert.True((bool)Json(admin.Open<ContactEditController>().SubmitEdit(vm), "implStatus"));

                var brief = (IEnumerable)Json(admin.Open<ContactViewController>().GetContactEventBriefList(card, 5), "result");
                Assert.Single(brief.Cast<object>());
                // the event's files are served to a signed-in browser only
                Assert.Throws<System.Web.HttpException>(() => new Browser().Open<BaseController>().DownloadEventFile(ev.Guid, Guid.NewGuid(), "attach"));
            }
        }

        [Fact]
        public void PublicCategoriesAreManagedWithConflictHandling()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid cate = Category(admin, "Partners");

                var update = (CategoryOperationViewModel)admin.Open<PublicCardController>().UpdateCategoryDialog(cate).Model;
                update.Name = "Suppliers";
                // A wrong MD5 makes the category look changed since the dialog opened, so the save
                // is refused with ErrorOptimisticLocking.
                update.MD5 = "stale";
                var conflict = admin.Open<PublicCardController>().SubmitCategoryMethod(update);
                Assert.False((bool)Json(conflict, "success"));
                Assert.Equal(RetCode.ErrorOptimisticLocking, Json(conflict, "retCode"));
                // Resolving the conflict with true applies the pending rename, so the answer names
                // Suppliers.
                Assert.Equal("Suppliers", Json(admin.Open<PublicCardController>().CategoryOperationConflict(true), "name"));

                Assert.True((bool)Json(admin.Open<PublicCardController>().AddUsualCategory(cate.ToString()), "success"));
                var usual = (List<CategoryNodeViewModel>)((JsonResult)admin.Open<PublicCardController>().GetUsualCategories()).Data;
                Assert.Contains(usual, n => n.key == cate.ToString());

                var delete = (CategoryOperationViewModel)admin.Open<PublicCardController>().DeleteCategoryDialog(cate).Model;
                Assert.True((bool)Json(admin.Open<PublicCardController>().SubmitCategoryMethod(delete), "success"));
                using (var db = new WCCDbContext())
                {
                    Assert.False(new CategoryRepository(db).IsCategoryExist(cate));
                }
            }
        }

        [Fact]
        public void FavouriteCategoriesShowTheirCards()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid cate = Category(admin, "Favourites");
                Card(admin, cate, "Fay");

                // Favourites take a JSON list of category GUIDs, and the message reports how many
                // were added.
                var added = admin.Open<PublicCardController>().AddFavoriteCategoryMethod(Cards(cate));
                Assert.NotNull(Json(added, "data"));
                Assert.StartsWith("Add to Favorite Category successfully: 1 successful", (string)Json(added, "message"));
                var tree = (IEnumerable)((JsonResult)admin.Open<MyCardController>().GetFavoriteCategories()).Data;
                Assert.Single(tree.Cast<object>());
                Assert.Equal(1, Json(admin.Open<MyCardController>().GetFavoriteContacts(cate.ToString(), 10, 1, null, "FirstName", "asc"), "total"));
            }
        }

        [Fact]
        public void CardsAreCopiedMovedAndDeletedInBulk()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid from = Category(admin, "From"), to = Category(admin, "To");
                Guid card = Card(admin, from, "Gus");

                // Copying and then moving into the same target leaves a total of 2 there. The copy
                // is therefore a card of its own, next to the moved original.
                Assert.True((bool)Json(admin.Open<PublicCardController>().CopyContactMethod(to, Cards(card)), "success"));
                var moved = admin.Open<PublicCardController>().ChangeCategoryMethod(to, Cards(card));
                Assert.True((bool)Json(moved, "success"));
                Assert.StartsWith("Move result: [Move success: 1 cards", (string)Json(moved, "message"));
                Assert.Equal(2, Json(admin.Open<PublicCardController>().GetPublicContacts(to.ToString(), 10, 1, null, "FirstName", "asc"), "total"));

                // A stale RowVersion fails the whole delete.
                var stale = JsonConvert.SerializeObject(new[] { new RequestContactInfo { Guid = card, RowVersion = "stale" } });
                var refused = admin.Open<ContactController>().DelContact(stale);
                Assert.False((bool)Json(refused, "result"));
                // The refusal's reason is the shared conflict message resource.
                Assert.Equal(WCResources.Resource.IDS_Error_Conflict_Msg, Json(refused, "reason"));

                // With the current RowVersion the delete succeeds, and IsContactDeleted then
                // reports the card as deleted.
                var current = JsonConvert.SerializeObject(new[] { new RequestContactInfo { Guid = card, RowVersion = RowVersion(card) } });
                var deleted = (List<ContactProcessRetInfoViewModel>)((JsonResult)admin.Open<ContactController>().DelContact(current)).Data;
                Assert.Equal(RetCode.SUCCESS, deleted.Single().retCode);
                using (var db = new WCCDbContext())
                {
                    Assert.Equal(RetCode.True, new ContactRepository(db).IsContactDeleted(card));
                }
            }
        }

        [Fact]
        public void CardsAreFoundByKeywordAndAdvancedSearch()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid cate = Category(admin, "Search");
                Card(admin, cate, "Zelda");
                Card(admin, cate, "Yuri");

                Assert.Equal(1, Json(admin.Open<SearchController>().GetByKeywords(1, 10, "Zelda", "FirstName", "asc"), "total"));
                var cond = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "advSearch.IsOr", "false" }, { "advSearch.FieldType1", "1" }, { "advSearch.FieldValue1", "Yuri" },
                    { "advSearch.WithCategory", "false" }, { "advSearch.WithDateRange", "false" }
                });
                // The advanced search takes its conditions as a JSON dictionary of form field
                // names and their values.
                Assert.Equal(1, Json(admin.Open<SearchController>(ajax: true).AdvancedSearchAction(cond, false, 1, 10, "FirstName", "asc"), "total"));
            }
        }

        [Fact]
        public void RecycleBinRestoresAndPurgesCards()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                Guid cate = Category(admin, "Bin");
                Guid kept = Card(admin, cate, "Kim"), purged = Card(admin, cate, "Pat");
                // DeleteContactMethod puts both cards in the recycle bin, where GetByDeleted
                // counts them.
                admin.Open<PublicCardController>().DeleteContactMethod(Cards(kept, purged));

                Assert.Equal(2, Json(admin.Open<RecycleBinController>().GetByDeleted(null, 1, 10, null, "FirstName", "asc"), "totalrecords"));
                // RowVersion is read at the moment of each call, so the token reflects the
                // deletion just made.
                string Info(Guid g) => JsonConvert.SerializeObject(new[] { new RequestContactInfo { Guid = g, RowVersion = RowVersion(g) } });

                var restored = (List<ContactProcessRetInfoViewModel>)((JsonResult)admin.Open<RecycleBinController>().Restore(Info(kept))).Data;
                Assert.Equal(RetCode.SUCCESS, restored.Single().retCode);
                var removed = (List<ContactProcessRetInfoViewModel>)((JsonResult)admin.Open<RecycleBinController>().Remove(Info(purged))).Data;
                Assert.Equal(RetCode.SUCCESS, removed.Single().retCode);
                Assert.Equal(0, Json(admin.Open<RecycleBinController>().GetByDeleted(null, 1, 10, null, "FirstName", "asc"), "totalrecords"));
                // With the bin emptied, CleanOldCards(3) finds nothing to clean and says so in
                // errCode.
                Assert.Equal(RetCode.NO_OLD_DELETED_CONTACTS, Json(admin.Open<RecycleBinController>().CleanOldCards(3), "errCode"));
            }
        }
    }
}
