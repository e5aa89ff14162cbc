/*
 * Serves the contact editor: it builds the edit form for a new or existing contact, saves it with
 * permission, version and category checks, and handles ID photo uploads, previews and crops
 * through a temp file named in the ImageEditSession. Every form is tied to an event token made by
 * EventAction_CreateSession, and event add, edit and delete calls are staged against that token
 * until SubmitEdit closes the session or CancelEdit cancels it. SaveContact commits the contact
 * and its category in one transaction scope and the photo in a second one. When the row versions
 * disagree, the view model is parked in ContactEditSession so HandleContactEditConflict can either
 * retry the save with fresh versions or cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WCUtilSDK;
using WorldCardCloud.ViewModels;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCException;
using WorldCardCloud.Custom;
using WorldCardCloud.Sessions;
using Newtonsoft.Json;
using WorldCardCloud.Helpers;
using WCDatabase.Common;
using WCDatabase.Repository;
using System.Web.Helpers;
using WCDatabase;
using WCResources;
using System.Transactions;
using System.Drawing;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using System.Data.Entity;

namespace WorldCardCloud.Controllers
{
    /// <summary>
    /// Every action needs the custom authorization attribute. The controller holds no instance
    /// state of its own: each step opens a fresh WCCDbContext with short-lived repositories, and
    /// data that has to outlive a request is kept in the ContactEditSession and ImageEditSession
    /// wrappers or under the event token.
    /// </summary>
    [CustomAuthorize]
    public class ContactEditController : BaseController
    {
        #region Main Index
        public ActionResult Index()
        {
            return View();
        }
        #endregion

        #region Action Methods

        /// <summary>
        /// Builds the editor for a new contact placed in category cGuid, owned by the current user,
        /// with one event session opened for it. The result is the same "Edit" partial view that
        /// Edit returns, with ViewModelMode set to New so SaveContact later takes the add path.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        [WCHandleError]
        public PartialViewResult AddNew(Guid cGuid, int srcPageVal)
        {
            WCContact contact = new WCContact();
            ContactViewModel vm = new ContactViewModel();

            // The list of defined custom field names is loaded first because the padding loop at
            // the end of this method walks it.
            vm.CustomFieldNameList = CustomFieldHelper.GetCustomFieldNameList().ToList();                 //自訂欄位

            vm.ViewModelMode = (int)ContactViewModelMode.New;
            vm.SrcPageValue = srcPageVal;
            vm.IsWritable = true;
            // The view model is filled from an empty WCContact, and only then is OwnerGuid set.
            // Running these two steps the other way round would let the conversion overwrite the
            // owner.
            vm.ToContactViewModel(contact);
            Guid currentUser = GetCurrentLoginAccountGuid();
            vm.OwnerGuid = currentUser;

            ContactCategory conCategory = null;
            WCCPermissionType permission = WCCPermissionType.None;
            String conCatPath = String.Empty;
            Guid newContactGuid = default(Guid);

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                // for account name
                using (AccountRepository accRepo = new AccountRepository(dbContext))
                {
                    vm.OwnerName = accRepo.GetDisplayNameByGuid(vm.OwnerGuid);
                }

                using (CategoryRepository cateRepo = new CategoryRepository(dbContext))
                {
                    // The existence check and the null check after GetByGuid both throw the same
                    // category-not-found exception, so a missing category stops the method before
                    // any path lookup.
                    if (!cateRepo.IsCategoryExist(cGuid))
                    {
                        throw new WCDataNotFoundException(WCDataNotFoundException.ErrorType.Category);
                    }

                    conCategory = cateRepo.GetByGuid(cGuid);
                    if (conCategory == null)
                    {
                        throw new WCDataNotFoundException(WCDataNotFoundException.ErrorType.Category);
                    }

                    Dictionary<Guid, WCCategoryPathInfo> pathGuidDict;
                    HashSet<Guid> cgHashSet = new HashSet<Guid>();
                    cgHashSet.Add(conCategory.Guid);
                    // Contacts opened from the MyCard page resolve their category path in the
                    // Favorite tree, and every other source page resolves it in the Public tree.
                    // SelectedContactCategory makes the same choice, so the label shown here
                    // matches the one shown after the user picks a new category.
                    if(vm.SrcPageValue == (int)SourcePage.MyCard)
                    {
                        cateRepo.GetCategoryPathInfo(currentUser, cgHashSet, WCCategoryPathType.Favorite, out pathGuidDict);
                    }
                    else
                    {
                        cateRepo.GetCategoryPathInfo(currentUser, cgHashSet, WCCategoryPathType.Public, out pathGuidDict);
                    }

                    WCCategoryPathInfo pathInfo;
                    if (pathGuidDict.TryGetValue(conCategory.Guid, out pathInfo))
                    {
                        // The leading slash is dropped from the relative path for display, so
                        // "/Sales/East" becomes "Sales/East".
                        conCatPath = pathInfo.RelativePath.TrimStart("/".ToCharArray());
                        permission = pathInfo.Permission;
                    }
                    else
                    {
                        // If the category has no path entry for this user, the label stays empty
                        // and the permission stays None, which means the category shows as not
                        // movable.
                        conCatPath = string.Empty;
                    }
                }

                vm.PublicCategories.srcPageVal = srcPageVal;
                // The chosen category is the first entry of PublicCategories.Categories.
                // SaveContact reads Categories[0] for both the permission check and the move, so
                // this slot is the one that counts.
                vm.PublicCategories.Categories.Add(new SelectPublicCategoryViewModel
                {
                    Guid = conCategory.Guid,
                    Name = conCatPath,
                    IsMovable = permission.HasFlag(WCCPermissionType.Modify),
                    Cascade = conCatPath
                });

                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    // Opens the event-editing session and keeps its token on the view model. Later
                    // event actions and the final SubmitEdit or CancelEdit all use this token.
                    contactRepo.EventAction_CreateSession(vm.Guid, out newContactGuid);
                    vm.EventToken = newContactGuid;
                }

            }

            // Adds a blank, writable-as-the-form entry for each defined custom field that the
            // contact has no value for. The editor then shows one row per defined field; for
            // example, with fields A, B and C defined and only B stored, blank A and C entries are
            // appended.
            foreach (var item in vm.CustomFieldNameList)
            {
                if (!vm.CustomFields.Any(obj => obj.CustomGuid == item.CustomGuid))
                {
                    var newItem = new ContactCustomField();
                    newItem.CustomGuid = item.CustomGuid;
                    newItem.FieldName = item.FieldName;
                    newItem.Value = string.Empty;
                    newItem.IsWritable = vm.IsWritable;
                    vm.CustomFields.Add(newItem);
                }
            }

            return PartialView("Edit", vm);
        }

        /// <summary>
        /// Builds the editor for an existing contact identified by cid, with a new event session,
        /// in Edit mode.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [WCHandleError]
        public ActionResult Edit(string cid, int srcPageVal)
        {
            // Any existence status other than the RetCode default value is treated as
            // card-not-found and stops the request with an exception.
            if (default(RetCode) != this.GetContactExistStatus(cid))
            {
                throw new Exception(Resource.IDS_Error_CardNotFound_Msg);

            }

            // The contact's detail, including CustomFieldNameList and IsWritable, comes from
            // GetContactDetail. The mode and source page are stamped on afterwards.
            ContactViewModel vm = GetContactDetail(cid, srcPageVal);
            vm.ViewModelMode = (int)ContactViewModelMode.Edit;
            vm.SrcPageValue = srcPageVal;
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    Guid tempOutputGuid;
                    // Each opening of the editor starts its own event session keyed on the
                    // contact's Guid, so event changes made in this form stay separate until the
                    // form is submitted.
                    contactRepo.EventAction_CreateSession(vm.Guid, out tempOutputGuid);
                    vm.EventToken = tempOutputGuid;
                }
            }


            // Same padding as in AddNew: every defined custom field missing from the stored values
            // gets a blank row that follows the form's writability.
            foreach (var item in vm.CustomFieldNameList)
            {
                if (!vm.CustomFields.Any(obj => obj.CustomGuid == item.CustomGuid))
                {
                    var newItem = new ContactCustomField();
                    newItem.CustomGuid = item.CustomGuid;
                    newItem.FieldName = item.FieldName;
                    newItem.Value = string.Empty;
                    newItem.IsWritable = vm.IsWritable;
                    vm.CustomFields.Add(newItem);
                }
            }

            return PartialView("Edit", vm);
        }

        /// <summary>
        /// Saves the model in two steps and returns the first non-OK code it meets. The first
        /// transaction checks permissions and versions, adds or updates the contact, and links it
        /// to Categories[0]. The second applies the ID photo change. A return inside a scope skips
        /// Complete, so that scope's work is rolled back, but the first scope's work is already
        /// committed by the time the photo step runs.
        /// </summary>
        private RetCode SaveContact(ContactViewModel model)
        {
            // Check if the publicCategories is been set
            if (!model.PublicCategories.Categories.Any())
            {
                throw new ArgumentException(Resource.IDS_ContactEdit_Err_WithoutSelectPubCate_Msg);
            }

            // A new contact is always owned by the caller, whatever OwnerGuid the posted model
            // carries. On edit the posted owner is kept.
            Guid currentUser = GetCurrentLoginAccountGuid();
            if (model.Mode == ContactViewModelMode.New)
            {
                model.OwnerGuid = currentUser;
            }
            RetCode result = default(RetCode);
            using (var dbContext = new WCCDbContext())
            {
                bool hasAddPermission = false;
                bool hasModifyPermission = false;
                bool hasMovePermission = false;
                // The modification time is stamped before the model is converted, so the WCContact
                // that gets stored carries it.
                model.ModifiedTimeUTC = DateTime.UtcNow;
                var contact = model.ContactViewModelToWCContact();
                if (contact == null)
                {
                    throw new ArgumentException(Resource.IDS_ContactEdit_Err_TransformCntFailed_Msg);
                }

                // ReadCommitted isolation with a one-minute timeout. A scope that is not completed
                // within that time is aborted.
                TransactionOptions transactionOptions = new TransactionOptions()
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = new TimeSpan(0, 1, 0)
                };

                // Everything up to childScope.Complete() below belongs to one transaction. Each
                // early return leaves the scope without completing it, so the contact and category
                // changes made so far are rolled back.
                using (TransactionScope childScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    using (var permissionRepo = new PermissionRepository(dbContext))
                    {
                        WCCPermissionType permission = WCCPermissionType.None;
                        // Adding a contact needs the Add flag on the target category, plus Modify
                        // on it so the contact can be placed there. The add check is made first,
                        // so a caller lacking both gets Err_CardAddPermDeny.
                        if (model.Mode == ContactViewModelMode.New)
                        {
                            permission = permissionRepo.GetAccountPermission(currentUser, model.PublicCategories.Categories[0].Guid);
                            hasAddPermission = permission.HasFlag(WCCPermissionType.Add);
                            hasMovePermission = permission.HasFlag(WCCPermissionType.Modify);
                            if (!hasAddPermission) return RetCode.Err_CardAddPermDeny;
                            if (!hasMovePermission) return RetCode.Err_CatMovePermDeny;

                        }
                        else if (model.Mode == ContactViewModelMode.Edit)
                        {
                            // Editing needs AccessAll on the contact itself and Modify on the
                            // target category. The same permission variable is reused for both
                            // lookups, so only the two booleans carry the results forward.
                            permission = permissionRepo.GetAccountPermissionByContact(currentUser, model.Guid);
                            hasModifyPermission = permission.HasFlag(WCCPermissionType.AccessAll);
                            permission = permissionRepo.GetAccountPermission(currentUser, model.PublicCategories.Categories[0].Guid);
                            hasMovePermission = permission.HasFlag(WCCPermissionType.Modify);
                            if (!hasModifyPermission) return RetCode.Err_CardModifyPermDeny;
                            if (!hasMovePermission) return RetCode.Err_CatMovePermDeny;
                        }
                    }
                    using (var contactRepo = new ContactRepository(dbContext))
                    {
                        result = default(RetCode);

                        // Repository log events are routed to HandlePostAction for as long as this
                        // repository lives.
                        contactRepo.EventAddSystemLog += HandlePostAction;

                        if (model.Mode == ContactViewModelMode.Edit)
                        {
                            var originContact = contactRepo.GetByGuid(model.Guid);
                            if (originContact == null)
                            {
                                return RetCode.Err_CardNotFound;
                            }

                            // For WebService v1.1 Sync Status, could not modify the "D"eleted status contact
                            if (RetCode.OK == contactRepo.IsContactDeleted(originContact.Guid))
                            {
                                return RetCode.Err_CardNotFound;
                            }

                            // Check Contact version: fail to update if not the same
                            if (!originContact.RowVersion.Equals(contact.RowVersion))
                            {
                                // On a contact version mismatch the whole posted model is parked
                                // in the session before returning. HandleContactEditConflict
                                // depends on finding it there when the user chooses to override or
                                // cancel.
                                SetContactViewModelSession(model);
                                return RetCode.Err_ContactConflict;
                            }

                            // Check Image version
                            WCImageField iiOld = originContact.ImageInfo.SingleOrDefault(obj =>
                                obj.ImageType == WCDatabase.Common.WCCContactImageType.CardPhoto);
                            // The photo versions are compared only when both the stored and the
                            // posted contact have a card photo. A photo that was added or removed
                            // on one side alone does not count as a conflict here.
                            WCImageField iiNew = contact.ImageInfo.SingleOrDefault(obj =>
                                obj.ImageType == WCDatabase.Common.WCCContactImageType.CardPhoto);
                            if (iiOld != null && iiNew != null && !iiOld.RowVersion.Equals(iiNew.RowVersion))
                            {
                                SetContactViewModelSession(model);
                                return RetCode.Err_ContactConflict;
                            }
                        }

                        // Adds the new contact for the current user, or updates the existing one.
                        // A non-OK code from Update ends the save with the scope still open, which
                        // rolls it back.
                        if (model.Mode == ContactViewModelMode.New)
                        {
                            if (!hasAddPermission)
                                throw new Exception(Resource.IDS_Error_CardCreatePermDeny_Msg);
                            contactRepo.Add(contact, currentUser);
                        }
                        else if (model.Mode == ContactViewModelMode.Edit)
                        {
                            if (!hasModifyPermission)
                                throw new Exception(Resource.IDS_Error_CardModifyPermDeny_Msg);

                            result = contactRepo.Update(contact);
                            if (result != RetCode.OK)
                            {
                                return result;
                            }
                        }
                        // Persists the contact before the category link is made, because
                        // AddContactToCategory below uses contact.Guid.
                        contactRepo.SaveChanges();
                    }

                    // The category link is written only when the flag for the current mode is set.
                    // For New that is the Add flag, for Edit the Modify flag on the target
                    // category.
                    if (
                        (model.Mode == ContactViewModelMode.Edit && hasMovePermission != false)
                        || (model.Mode == ContactViewModelMode.New && hasAddPermission != false)
                        )
                    {
                        using (var catRepo = new CategoryRepository(dbContext))
                        {
                            catRepo.EventAddSystemLog += HandlePostAction;

                            result = default(RetCode);

                            // Move To Category
                            var category = catRepo.GetByGuid(model.PublicCategories.Categories[0].Guid);
                            // A target category that is missing or soft-deleted aborts the whole
                            // first transaction, including the contact insert or update already
                            // saved.
                            if (category == null || category.IsDeleted)
                            {
                                return RetCode.Err_InvalidateCategory;
                            }

                            // Links the contact to the chosen category. A non-OK code is returned
                            // as is and rolls back the scope.
                            result = catRepo.AddContactToCategory(category, contact.Guid);
                            if (result != RetCode.OK)
                            {
                                return result;
                            }

                            catRepo.SaveChanges();
                        }
                    }
                    // Commits the contact and category changes together. The photo step below runs
                    // in a separate scope.
                    childScope.Complete();
                }

                // Save Image
                transactionOptions = new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = new TimeSpan(0, 1, 0)
                };

                // Second transaction, for the ID photo only. Its failures cannot undo the contact
                // save above.
                using (TransactionScope childScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    using (var contactRepo = new ContactRepository(dbContext))
                    {
                        // The temp file name comes from the image session that UploadFiles filled
                        // in. With no upload, the name is empty and the path is just the temp
                        // folder.
                        ImageEditSession imgEditSes = new ImageEditSession();
                        string idPhotoFileName = imgEditSes.IdPhotoFileName ?? string.Empty;
                        string idPhotoPath = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), idPhotoFileName);

                        // IdPhotoState, which the posted model supplies, decides what happens to
                        // the card photo. NoChange leaves both the temp file and the stored image
                        // alone.
                        switch (model.IdPhotoState)
                        {
                            case IdPhotoSaveState.Add:
                            case IdPhotoSaveState.Modify:
                                // Add and Modify both need the uploaded temp file. If it cannot be
                                // loaded, an exception is thrown instead of a RetCode being
                                // returned.
                                Image image = ImageHelper.LoadImage(idPhotoPath);
                                if (image == null)
                                {
                                    throw new Exception(Resource.IDS_Error_GetDataFromSessionFailed_Msg);
                                }

                                //insert
                                if (!contact.ImageInfo.Any(obj => obj.ImageType == WCCContactImageType.CardPhoto))
                                {
                                    // If the contact has no card photo record yet, a new one is
                                    // created from the image. Otherwise the existing record's
                                    // image is replaced through SaveImage.
                                    var ii = contactRepo.CreateImage(contact.Guid, WCCContactImageType.CardPhoto, image);
                                    if (ii != null) contact.ImageInfo.Add(ii);
                                }
                                else
                                {
                                    var idPhoto = contact.ImageInfo.SingleOrDefault(obj => obj.ImageType == WCCContactImageType.CardPhoto);

                                    if (idPhoto != null)
                                    {
                                        result = contactRepo.SaveImage(idPhoto, image, false);
                                    }

                                    if (result != RetCode.OK)
                                    {
                                        return result;
                                    }
                                }

                                // After the database save, the bitmap is released and the session
                                // name is cleared before the temp file is deleted. Releasing the
                                // bitmap first lets the file be removed, and clearing the name
                                // keeps the next upload from reusing it.
                                contactRepo.SaveChanges();
                                image.Dispose();

                                imgEditSes.IdPhotoFileName = null;
                                ImageHelper.DeleteImage(idPhotoPath);
                                break;
                            // Remove drops the temp file and the session name first, then deletes
                            // the stored card photo record if there is one. A contact without a
                            // card photo is simply saved unchanged.
                            case IdPhotoSaveState.Remove:
                                imgEditSes.IdPhotoFileName = null;
                                ImageHelper.DeleteImage(idPhotoPath);

                                var img = contact.ImageInfo.SingleOrDefault(obj => obj.ImageType == WCCContactImageType.CardPhoto);
                                if (img != null)
                                {
                                    result = contactRepo.DeleteImage(img);
                                    if (result != RetCode.OK)
                                    {
                                        return result;
                                    }
                                    contact.ImageInfo.Remove(img);
                                }
                                contactRepo.SaveChanges();
                                break;
                            case IdPhotoSaveState.NoChange:
                                // do nothing
                                break;
                        }
                    }
                    childScope.Complete();
                }
            }

            // OK is returned only when both transactions have completed.
            return RetCode.OK;
        }


        /// <summary>
        /// Stores the model, or null to clear it, in the contact edit session. This is the handoff
        /// between a conflicting save and HandleContactEditConflict.
        /// </summary>
        private void SetContactViewModelSession(ContactViewModel model)
        {
            ContactEditSession contactEditSession = new ContactEditSession();
            contactEditSession.ContactData = model;
        }

        /// <summary>
        /// Reads back the model parked by SetContactViewModelSession. It can be null if nothing was
        /// parked.
        /// </summary>
        private ContactViewModel GetContactViewModelSession()
        {
            ContactEditSession contactEditSession = new ContactEditSession();
            return contactEditSession.ContactData;
        }

        /// <summary>
        /// Posts the full edit form. On success the event session is closed and the client gets the
        /// saved category and contact Guids. On a save failure it gets implStatus false with the
        /// RetCode, and the event session stays open so the user can retry or resolve a conflict.
        /// </summary>
        [ValidateAntiForgeryToken]
        [WCHandleError]
        [HttpPost]
        public JsonResult SubmitEdit(ContactViewModel model)
        {
            // Model binding errors are checked before the null check, so an invalid post fails
            // with the verify-model message.
            if (!ModelState.IsValid)
            {
                throw new ArgumentException(Resource.IDS_ContactEdit_Err_VerifyModelFailed_Msg);
            }

            if (model == null)
            {
                throw new ArgumentException(Resource.IDS_ContactEdit_Err_ModelNull_Msg);
            }

            RetCode result = default(RetCode);

            ContactSaveInfoViewModel contactInfo = null;

            result = SaveContact(model);

            if (result != RetCode.OK)
            {
                // A save failure, including Err_ContactConflict, is reported in the JSON without
                // throwing, so the client can branch on repoRetCode.
                return Json(new { implStatus = false, repoRetCode = result });
            }

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    // The event session is closed only after a successful save, so staged event
                    // changes outlast a failed or conflicting save attempt.
                    contactRepo.EventAction_CloseSession(model.EventToken);
                }
            }

            // The saved-contact summary is looked up again after the save, so the returned
            // category Guid reflects what was actually stored.
            contactInfo = ContactSaveInfo(model.Guid);
            return Json(new
            {
                implStatus = true,
                savedPublicCategoryGuid = contactInfo != null ? contactInfo.PublicCategoryGuid : Guid.Empty,
                savedContactGuid = contactInfo != null ? contactInfo.Guid : Guid.Empty,
                saveSrcPageValue = model.SrcPageValue,
                saveContactViewModelMode = model.ViewModelMode
            });
        }

        /// <summary>
        /// Discards the event session named by the token and returns the repository's code. The
        /// contact itself is not touched.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        [WCHandleError]
        public JsonResult CancelEdit(Guid eventToken)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    RetCode retCode = contactRepo.EventAction_CancelSession(eventToken);
                    return Json(new
                    {
                        repoRetCode = retCode
                    });
                }
            }
        }

        /// <summary>
        /// Resolves a save conflict that SaveContact recorded. The parked model is read and the
        /// session slot is cleared at once, so each conflict can be resolved only one time. With
        /// isOverride the posted data is saved over the newer row; without it the event session is
        /// cancelled and Err_UserCancelEdit is reported.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult HandleContactEditConflict(bool isOverride)
        {
            ContactViewModel vm = this.GetContactViewModelSession();
            this.SetContactViewModelSession(null);

            object retObj = null;

            if (isOverride)
            {
                // Override Mode
                if (vm == null)
                {
                    throw new ArgumentException(Resource.IDS_ContactEdit_Err_ModelNull_Msg);
                }
                else
                {
                    // Replaces the stale contact and photo row versions with the current ones. The
                    // retried SaveContact then passes its version checks and writes the parked
                    // data over the other change.
                    using (WCCDbContext dbContext = new WCCDbContext())
                    {
                        using (ContactRepository contactRepo = new ContactRepository(dbContext))
                        {
                            // Update contact version to latest
                            vm.RowVersion = contactRepo.GetRowVersion(vm.Guid);

                            // Update image version to latest
                            foreach (var image in vm.ImageInfos)
                            {
                                image.RowVersion = contactRepo.GetImageRowVersion(image.Guid);
                            }
                        }
                    }

                    // The retry can still fail on permissions, category or photo steps. It can
                    // also conflict again if another change lands between the version refresh and
                    // the save, in which case the model is parked anew.
                    var saveResult = SaveContact(vm);
                    if (saveResult != RetCode.OK)
                    {
                        retObj = new { implStatus = false, repoRetCode = saveResult };
                        return Json(retObj);
                    }

                    using (WCCDbContext dbContext = new WCCDbContext())
                    {
                        using (ContactRepository contactRepo = new ContactRepository(dbContext))
                        {
                            // Mirrors SubmitEdit: the event session is closed only after a
                            // successful override save.
                            contactRepo.EventAction_CloseSession(vm.EventToken);
                        }
                    }

                    var contactInfo = ContactSaveInfo(vm.Guid);
                    retObj = new
                    {
                        implStatus = true,
                        savedPublicCategoryGuid = contactInfo != null ? contactInfo.PublicCategoryGuid : Guid.Empty,
                        savedContactGuid = contactInfo != null ? contactInfo.Guid : Guid.Empty,
                        saveSrcPageValue = vm.SrcPageValue,
                        saveContactViewModelMode = vm.ViewModelMode
                    };
                }
            }
            else
            {
                // Cancel and No Change Mode
                using (WCCDbContext dbContext = new WCCDbContext())
                {
                    using (ContactRepository contactRepo = new ContactRepository(dbContext))
                    {
                        // The cancel branch reads the token from the parked model without checking
                        // it for null.
                        contactRepo.EventAction_CancelSession(vm.EventToken);
                    }
                }

                retObj = new { implStatus = false, repoRetCode = RetCode.Err_UserCancelEdit };
            }

            return Json(retObj);
        }

        /// <summary>
        /// Returns a blank, writable name row for the client to insert into the form. The other
        /// Edit*EntryRow actions below do the same for their own field types and views.
        /// </summary>
        [HttpPost]
        public PartialViewResult EditNameEntryRow()
        {
            return PartialView("EditRows/NameEntry", new ContactNameField()
            {
                IsWritable = true
            });
        }

        [HttpPost]
        public PartialViewResult EditCompanyEntryRow()
        {
            return PartialView("EditRows/CompanyEntry", new ContactCompanyField()
            {
                IsWritable = true
            });
        }

        /// <summary>
        /// fieldType is passed straight to the ContactStringField constructor, so one view serves
        /// every string field type.
        /// </summary>
        [HttpPost]
        public PartialViewResult EditStringEntryRow(int fieldType)
        {
            return PartialView("EditRows/StringEntry", new ContactStringField(fieldType)
            {
                IsWritable = true
            });
        }

        [HttpPost]
        public PartialViewResult EditAddressEntryRow()
        {
            return PartialView("EditRows/AddressEntry", new ContactAddressField()
            {
                IsWritable = true
            });
        }

        [HttpPost]
        public PartialViewResult EditInstantMessageEntryRow()
        {
            return PartialView("EditRows/InstantMessageEntry", new ContactInstantMessageField()
            {
                IsWritable = true
            });
        }

        [HttpPost]
        public PartialViewResult EditDateEntryRow()
        {
            return PartialView("EditRows/DateEntry", new ContactDateField()
            {
                IsWritable = true
            });
        }

        /// <summary>
        /// A nickname row is an Other-type string field that carries the fixed label shown here,
        /// rendered with the OtherEntry view.
        /// </summary>
        [HttpPost]
        public PartialViewResult EditNickNameEntryRow()
        {
            return PartialView("EditRows/OtherEntry", new ContactStringField((int)WCCContactStringType.Other)
            {
                Label = "_$<nickname>$_",
                IsWritable = true
            });
        }

        [HttpPost]
        public PartialViewResult EditCustomEntryRow()
        {
            return PartialView("EditRows/CustomEntry", new ContactCustomField()
            {
                IsWritable = true
            });
        }

        /// <summary>
        /// Deserializes the posted name JSON and renders the name dialog for it. JSON that
        /// deserializes to null, such as the literal null, raises the parse-failed error.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public PartialViewResult EditNameDialog(string data)
        {
            ContactNameField nf = JsonConvert.DeserializeObject<ContactNameField>(data);
            if (nf == null)
            {
                throw new ArgumentException(Resource.IDS_Error_JSONParseFailed_Msg);
            }
            return PartialView(nf);
        }

        /// <summary>
        /// Round-trips the dialog's name JSON back to the client as a parsed object after checking
        /// that it is not null.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult EditNameMethod(string data)
        {
            ContactNameField data_struct = JsonConvert.DeserializeObject<ContactNameField>(data);
            if (data_struct == null)
            {
                throw new ArgumentException(Resource.IDS_Error_JSONParseFailed_Msg);
            }
            return Json(new
            {
                result = true,
                data = data_struct
            });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public PartialViewResult EditAddressDialog(string data)
        {
            // The address is run through GetAddressFormat before the null check, so a null
            // deserialization result reaches the helper first.
            ContactAddressField af = JsonConvert.DeserializeObject<ContactAddressField>(data);

            //0620 create address format
            af = AddressHelper.GetAddressFormat(af);

            if (af == null)
            {
                throw new ArgumentException(Resource.IDS_Error_JSONParseFailed_Msg);
            }
            return PartialView(af);
        }

        /// <summary>
        /// Turns the dialog's address JSON into stored address info for the user's language and
        /// returns it with its formatted display string.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult EditAddressMethod(string data)
        {
            ContactAddressField data_struct = JsonConvert.DeserializeObject<ContactAddressField>(data);
            if (data_struct == null)
            {
                throw new ArgumentException(Resource.IDS_Error_JSONParseFailed_Msg);
            }

            //0620 Get Current Language
            string languageKey = string.Empty;
            // The language comes from the culture cookie when it is present, and otherwise from
            // the first Accept-Language entry of the request.
            var langCookieValue = Request.Cookies[CK_CultureName];
            if (langCookieValue != null)
            {
                languageKey = langCookieValue.Value;
            }
            else
            {
                languageKey = Request.UserLanguages[0];
            }

            //0620 Parse address into JSON 
            data_struct = AddressHelper.MakeAddressInfo(data_struct, languageKey);

            //0620 ex. format : {Street| ZipCode| City| Zone (State)| Country}
            data_struct = AddressHelper.GetAddressFormat(data_struct);
            return Json(new
            {
                result = true,
                data = data_struct
            });
        }

        /// <summary>
        /// Renders the ID photo editing dialog. The photo actions below all work on the temp file
        /// named in the image session.
        /// </summary>
        [HttpPost]
        public PartialViewResult IdPhotoEditDialog()
        {
            return PartialView();
        }

        /// <summary>
        /// Stores an uploaded ID photo as a PNG temp file and records its name in the image
        /// session. Preview, crop, thumbnail and SaveContact later read that file.
        /// </summary>
        [HttpPost]
        public ActionResult UploadFiles()
        {
            Stream stream = null;
            try
            {
                // The first multipart file is used if there is one. Otherwise the raw request body
                // is read as the image.
                stream = Request.Files.Count > 0 ? Request.Files[0].InputStream : Request.InputStream;

                ImageEditSession imgEditSes = new ImageEditSession();
                // An existing session name is reused, so repeated uploads in one session overwrite
                // the same temp file instead of leaving new ones behind.
                string randomFileName = string.IsNullOrEmpty(imgEditSes.IdPhotoFileName) ? Guid.NewGuid().ToString() + ".png" : imgEditSes.IdPhotoFileName;
                // The name is appended to the temp path by string concatenation. This relies on
                // GetTempPath ending with a directory separator, which it does on Windows.
                string tempImagePath = global::System.IO.Path.GetTempPath() + randomFileName;

                // Decoding into a Bitmap rejects data that is not an image by throwing, and the
                // catch below turns that into an error JSON.
                var image = new Bitmap(stream);
                bool tryToSaveStatus = ImageHelper.SaveImage(tempImagePath, image, ImageFormat.Png);
                if (!tryToSaveStatus)
                {
                    return Json(new { result = false });
                }
                // The session name is recorded only after a successful save, so a failed upload
                // leaves the earlier photo's name in place.
                imgEditSes.IdPhotoFileName = randomFileName;
                var jsonResult = Json(new { result = true });
                // The success JSON is sent as text/plain instead of the JSON content type.
                jsonResult.ContentType = "text/plain";
                return jsonResult;
            }
            catch (Exception ex)
            {
                // Exceptions are returned as an error message field instead of result false, so
                // the client has to check for both shapes.
                return Json(new { error = ex.Message });
            }
            finally
            {
                stream.Close();
                stream.Dispose();
            }
        }

        /// <summary>
        /// Writes a display-size copy of the uploaded photo to the response, with caching disabled.
        /// The rand parameter is not read; it only varies the URL.
        /// </summary>
        [HttpGet]
        public void PreviewIdPhoto(string rand)
        {
            ImageEditSession imgEditSes = new ImageEditSession();
            string randomFileName = imgEditSes.IdPhotoFileName;
            string tempImagePath = global::System.IO.Path.GetTempPath() + randomFileName;
            Image image = ImageHelper.LoadImage(tempImagePath);
            HttpContext.Response.AddHeader("Cache-Control", "no-cache");
            if (image != null)
            {
                Stream stream = ImageHelper.ToStream(image, image.RawFormat);
                if (stream != null)
                {
                    WebImage webImage = new WebImage(stream);
                    stream.Close(); stream.Dispose();
                    if (webImage != null)
                    {
                        // Portrait and square images are fitted inside 300x300, and landscape
                        // images inside 400x400, keeping the aspect ratio and never enlarging. For
                        // example, an 800x600 photo becomes 400x300.
                        if(webImage.Width <= webImage.Height)
                        {
                            webImage = webImage.Resize(300, 300, true, true);                            
                        }
                        else
                        {
                            webImage = webImage.Resize(400, 400, true, true);                            
                        }
                        // The resized image overwrites the temp file. Crop coordinates sent
                        // afterwards therefore refer to this preview size, not to the uploaded
                        // size.
                        webImage.Save(tempImagePath, "png", true);
                        webImage.Write();
                    }
                }

            }

        }

        /// <summary>
        /// Crops the temp photo in place to the rectangle from (x1, y1) to (x2, y2) in the current
        /// image's pixels, and reports whether the image could be loaded.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CropIdPhoto(int x1, int y1, int x2, int y2)
        {
            ImageEditSession imgEditSes = new ImageEditSession();
            string randomFileName = imgEditSes.IdPhotoFileName;
            string tempImagePath = global::System.IO.Path.GetTempPath() + randomFileName;
            Image image = ImageHelper.LoadImage(tempImagePath);
            if (image != null)
            {
                Stream stream = ImageHelper.ToStream(image, image.RawFormat);
                if (stream != null)
                {
                    WebImage webImage = new WebImage(stream);
                    stream.Close(); stream.Dispose();
                    if (webImage != null)
                    {
                        // WebImage.Crop takes the amount to cut from the top, left, bottom and
                        // right. For a 400x300 image with x1=50, y1=20, x2=250 and y2=220, that
                        // cuts 20, 50, 80 and 150 and leaves 200x200.
                        webImage = webImage.Crop(y1, x1, webImage.Height - y2, webImage.Width - x2);
                        webImage.Save(tempImagePath, "png", true);
                    }

                    return Json(new
                    {
                        result = true
                    });
                }
            }

            return Json(new
            {
                result = false
            });
        }

        /// <summary>
        /// Streams a 128-pixel thumbnail of the current temp photo to the response without changing
        /// the file. The rand parameter only varies the URL.
        /// </summary>
        [HttpGet]
        public void GetUpdatedIdPhoto(string rand)
        {
            ImageEditSession imgEditSes = new ImageEditSession();
            string randomFileName = imgEditSes.IdPhotoFileName;
            string tempImagePath = global::System.IO.Path.GetTempPath() + randomFileName;
            int thumbImgWH = 128;
            Image image = ImageHelper.LoadImage(tempImagePath);
            if (image != null)
            {
                Stream stream = ImageHelper.ToStream(image, ImageFormat.Png);
                if (stream != null)
                {
                    WebImage webImage = new WebImage(stream);
                    stream.Close(); stream.Dispose();
                    if (webImage != null)
                    {
                        // The image is fitted to 128x128 keeping its aspect ratio, and here
                        // smaller images are enlarged. For example, 200x100 becomes 128x64 and
                        // 64x64 becomes 128x128.
                        webImage = webImage.Resize(thumbImgWH, thumbImgWH, true, false);
                        webImage.Write();
                    }
                }
            }

        }

        #endregion

        #region Contact Category
        /// <summary>
        /// Returns the display path and the movable flag for a category that the user picks in the
        /// editor, resolved the same way as in AddNew.
        /// </summary>
        [WCHandleError]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult SelectedContactCategory(Guid categoryGuid, int srcPageVal)
        {
            Guid currentUser = GetCurrentLoginAccountGuid();

            bool canMove = false;
            String categoryExtensionName = string.Empty;
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (CategoryRepository cateRepo = new CategoryRepository(dbContext))
                {
                    if (!cateRepo.IsCategoryExist(categoryGuid))
                    {
                        throw new Exception(Resource.IDS_Error_Conflict_Msg);
                    }

                    var cateFiltered = new HashSet<Guid>();
                    cateFiltered.Add(categoryGuid);

                    Dictionary<Guid, WCCategoryPathInfo> pathGuidDict;
                    // MyCard pages use the Favorite tree and all other pages use the Public tree,
                    // matching how AddNew builds the initial label.
                    if (srcPageVal == (int)SourcePage.MyCard)
                    {
                        cateRepo.GetCategoryPathInfo(currentUser, cateFiltered, WCCategoryPathType.Favorite, out pathGuidDict);
                    }
                    else
                    {
                        cateRepo.GetCategoryPathInfo(currentUser, cateFiltered, WCCategoryPathType.Public, out pathGuidDict);
                    }

                    WCCategoryPathInfo pathInfo;
                    // With no path entry for this user, the response carries an empty name and
                    // canMove false.
                    if (pathGuidDict.TryGetValue(categoryGuid, out pathInfo))
                    {
                        categoryExtensionName = pathInfo.RelativePath.TrimStart("/".ToCharArray());
                        canMove = pathInfo.Permission.HasFlag(WCCPermissionType.Modify);
                    }
                }
            }
            return Json(new
            {
                extensionName = categoryExtensionName,
                canMove
            });
        }

        /// <summary>
        /// Reads back the saved contact's Guid and its category Guid for the save response. A
        /// contact that is marked deleted, or that has no deleted-status record, raises a not-found
        /// exception.
        /// </summary>
        private ContactSaveInfoViewModel ContactSaveInfo(Guid contactGuid)
        {
            ContactSaveInfoViewModel vm = new ContactSaveInfoViewModel();
            Guid currentUser = GetCurrentLoginAccountGuid();
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    var contact = contactRepo.GetByGuid(contactGuid);

                    // For WebService v1.1 Sync Status, could not get the "D"eleted status contact for not showing it in the view
                    RetCode retVal = contactRepo.IsContactDeleted(contact.Guid);
                    // IsContactDeleted returns OK for a deleted contact. Both that result and
                    // ErrorDataNotFound hide the contact from the view.
                    if (RetCode.ErrorDataNotFound == retVal || RetCode.OK == retVal)
                    {
                        throw new WCDataNotFoundException(WCDataNotFoundException.ErrorType.Contact);
                    }

                    if (contact != null)
                    {
                        vm.Guid = contact.Guid;
                        // The category Guid is read from the repository after the save, not taken
                        // from the posted model.
                        vm.PublicCategoryGuid = contactRepo.GetCategoryGuid(contact.Guid);
                    }
                }
            }           

            return vm;
        }
        #endregion

        #region Event
        /// <summary>
        /// Returns up to count brief events for the editor's list. Events staged under the token
        /// and listed in editListJson come first, and committed events that were not edited fill
        /// the remaining places.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GetContactEventBriefList(Guid contactGuid, Guid eventToken, string editListJson, int count)
        {
            List<ContactEventFieldViewModel> returnEventList = new List<ContactEventFieldViewModel>();
            List<ContactEventFieldBriefViewModel> returnEventBriefList = new List<ContactEventFieldBriefViewModel>();

            List<Guid> editEventGuidList = JsonConvert.DeserializeObject<List<Guid>>(editListJson);

            if (editEventGuidList == null)
            {
                throw new NullReferenceException();
            }

            // Staged events are fetched only when the client reports edited Guids, and at most
            // count of them are fetched.
            if (editEventGuidList.Any())
            {
                List<ContactEventFieldViewModel> paginationEventList = GetUncommittedEventList(contactGuid, eventToken, editEventGuidList, count);

                returnEventList.AddRange(paginationEventList);
            }

            // Fills the remaining slots from the committed events. For example, with count 5 and 2
            // staged events, the first 3 committed events not in the edit list are added. A count
            // of 0 or less adds nothing here.
            if (returnEventList.Count < count)
            {
                int remainCount = count - returnEventList.Count;
                List<ContactEventFieldViewModel> contactEventList = GetContactEventList(contactGuid);

                foreach (ContactEventFieldViewModel item in contactEventList)
                {
                    // A committed event that also appears in the edit list is skipped, because its
                    // staged version replaces it.
                    if (editEventGuidList.Any(e => e.Equals(item.Guid)) == false)
                    {
                        returnEventList.Add(item);
                        remainCount--;
                        if (remainCount == 0) break;
                    }
                }
            }

            foreach (ContactEventFieldViewModel item in returnEventList)
            {
                returnEventBriefList.Add(new ContactEventFieldBriefViewModel(item));
            }

            return Json(new
            {
                result = true,
                list = returnEventBriefList
            });
        }

        /// <summary>
        /// Returns every event with download URLs filled in, without any paging. Staged events link
        /// to the temp download action with the token, and committed events link to the base
        /// controller's download action without it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GetContactEventDetailedList(Guid contactGuid, Guid eventToken, string editListJson)
        {
            List<ContactEventFieldViewModel> returnEventList = new List<ContactEventFieldViewModel>();

            List<Guid> editEventGuidList = JsonConvert.DeserializeObject<List<Guid>>(editListJson);

            if (editEventGuidList == null)
            {
                throw new NullReferenceException();
            }

            // Staged versions of the edited events are listed first.
            if (editEventGuidList.Any())
            {
                List<ContactEventFieldViewModel> uncommittedEventList = GetUncommittedEventList(contactGuid, eventToken, editEventGuidList);

                foreach (ContactEventFieldViewModel item in uncommittedEventList)
                {
                    item.EventImages.ForEach(e =>
                    {
                        // URLs of staged files point at DownloadTempEventFile, which needs the
                        // event token to find the session's copies.
                        e.Url = Url.Action(
                            "DownloadTempEventFile",
                            "ContactEdit",
                            new
                            {
                                eventGuid = e.EventGuid,
                                eventToken = eventToken,
                                fileGuid = e.Guid,
                                fileType = "image"
                            });
                    });

                    item.EventAttachments.ForEach(e =>
                    {
                        var extName = string.Empty;
                        // The extension is lowercased for display, so "Report.PDF" gets FileExt
                        // ".pdf". A file name without an extension leaves it empty.
                        extName = Path.GetExtension(e.Filename);
                        if (!string.IsNullOrEmpty(extName))
                        {
                            extName = extName.ToLower();
                        }

                        e.FileExt = extName;

                        e.Url = Url.Action(
                            "DownloadTempEventFile",
                            "ContactEdit",
                            new
                            {
                                eventGuid = e.EventGuid,
                                eventToken = eventToken,
                                fileGuid = e.Guid,
                                fileType = "attach"
                            });
                    });

                    returnEventList.Add(item);
                }
            }

            // Committed events are appended after the staged ones, minus any that the client is
            // editing.
            List<ContactEventFieldViewModel> contactEventList = GetContactEventList(contactGuid);

            foreach (ContactEventFieldViewModel item in contactEventList)
            {
                if (editEventGuidList.Any(e => e.Equals(item.Guid)) == false)
                {
                    item.EventImages.ForEach(e =>
                    {
                        // Committed files are served by DownloadEventFile on the Base controller,
                        // which takes no event token.
                        e.Url = Url.Action(
                            "DownloadEventFile",
                            "Base",
                            new
                            {
                                eventGuid = e.EventGuid,
                                fileGuid = e.Guid,
                                fileType = "image"
                            });
                    });

                    item.EventAttachments.ForEach(e =>
                    {
                        var extName = string.Empty;
                        extName = Path.GetExtension(e.Filename);
                        if (!string.IsNullOrEmpty(extName))
                        {
                            extName = extName.ToLower();
                        }

                        e.FileExt = extName;

                        e.Url = Url.Action(
                            "DownloadEventFile",
                            "Base",
                            new
                            {
                                eventGuid = e.EventGuid,
                                fileGuid = e.Guid,
                                fileType = "attach"
                            });
                    });

                    returnEventList.Add(item);
                }
            }

            return Json(new
            {
                result = true,
                list = returnEventList
            });
        }

        /// <summary>
        /// Opens the event dialog. With no eventGuid, a new blank event is created in the session
        /// and its Guid is taken from the repository; otherwise the staged copy of the given event
        /// is loaded with temp-file URLs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public PartialViewResult EventEdit(Guid? eventGuid, Guid eventToken)
        {
            WCEventField eventField = null;
            ContactEventFieldViewModel eventVM = null;

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    if (!eventGuid.HasValue)
                    {
                        Guid tempOutputGuid;
                        contactRepo.EventAction_CreateEvent(eventToken, out tempOutputGuid);
                        eventField = new WCEventField();
                        eventField.Guid = tempOutputGuid;
                        eventVM = new ContactEventFieldViewModel(eventField);
                        eventVM.SetEventToken(eventToken);
                    }
                    else
                    {
                        // A Guid that has no event under this token raises an exception instead of
                        // opening an empty dialog.
                        eventField =
                            contactRepo.EventAction_GetRefreshedEvent(eventToken, eventGuid.Value);
                        if (eventField == null)
                        {
                            throw new NullReferenceException();
                        }
                        eventVM = new ContactEventFieldViewModel(eventField);
                        eventVM.SetEventToken(eventToken);
                        eventVM.EventImages.ForEach(e => e.Url = Url.Action(
                            "DownloadTempEventFile",
                            "ContactEdit",
                            new
                            {
                                eventGuid = e.EventGuid,
                                eventToken = eventToken,
                                fileGuid = e.Guid,
                                fileType = "image"
                            }));

                        eventVM.EventAttachments.ForEach(e =>
                        {
                            var extName = string.Empty;
                            extName = Path.GetExtension(e.Filename);
                            if (!string.IsNullOrEmpty(extName))
                            {
                                extName = extName.ToLower();
                            }

                            e.FileExt = extName;

                            e.Url = Url.Action(
                                "DownloadTempEventFile",
                                "ContactEdit",
                                new
                                {
                                    eventGuid = e.EventGuid,
                                    eventToken = eventToken,
                                    fileGuid = e.Guid,
                                    fileType = "attach"
                                });
                        });
                    }
                }
            }

            return PartialView("EventEdit", eventVM);
        }

        /// <summary>
        /// Removes an event from the staged session and returns the repository's code. The
        /// committed data changes only when the contact is saved.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteEvent(Guid eventGuid, Guid eventToken)
        {
            RetCode repoRetCode = default(RetCode);

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    repoRetCode = contactRepo.EventAction_DeleteEvent(eventToken, eventGuid);
                }
            }

            return Json(new
            {
                repoRetCode
            });
        }

        /// <summary>
        /// Returns one staged event as JSON with temp download URLs, for refreshing the client
        /// after an edit.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetTempEvent(Guid eventGuid, Guid eventToken)
        {
            WCEventField eventField = null;
            ContactEventFieldViewModel eventVM = null;

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    eventField = contactRepo.EventAction_GetRefreshedEvent(eventToken,
                        eventGuid);

                    if (eventField == null)
                    {
                        throw new NullReferenceException();
                    }
                    eventVM = new ContactEventFieldViewModel(eventField);
                    eventVM.SetEventToken(eventToken);
                    eventVM.EventImages.ForEach(e => e.Url = Url.Action(
                        "DownloadTempEventFile",
                        "ContactEdit",
                        new
                        {
                            eventGuid = e.EventGuid,
                            eventToken = eventToken,
                            fileGuid = e.Guid,
                            fileType = "image"
                        }));

                    eventVM.EventAttachments.ForEach(e =>
                    {
                        // Unlike the other listings, the extension is kept in its original case
                        // here.
                        e.FileExt = Path.GetExtension(e.Filename);
                        e.Url = Url.Action(
                        "DownloadTempEventFile",
                        "ContactEdit",
                        new
                        {
                            eventGuid = e.EventGuid,
                            eventToken = eventToken,
                            fileGuid = e.Guid,
                            fileType = "attach"
                        });
                    });
                }
            }

            return Json(new
            {
                result = true,
                data = eventVM
            });
        }

        /// <summary>
        /// Applies a batch of staged actions to one event and then marks that event's edit as
        /// complete under the token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult SubmitEventEdit(string eventEditData)
        {
            ContactEventEditViewModel eventEditVM =
                JsonConvert.DeserializeObject<ContactEventEditViewModel>(
                    eventEditData);

            if (eventEditVM == null)
            {
                throw new NullReferenceException();
            }

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    // UPDATE_TEXT is the only action type accepted. Any other type throws before
                    // the completion call, so the event edit is not marked complete.
                    foreach (var eventAction in eventEditVM.EventEditActions)
                    {
                        switch (eventAction.ActionType)
                        {
                            case "UPDATE_TEXT":
                                contactRepo.EventAction_UpdateText(eventEditVM.EventToken,
                                    eventEditVM.EventGuid, eventAction.ActionValue);
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                    }
                    contactRepo.EventAction_CompleteOneEventEdit(eventEditVM.EventToken,
                        eventEditVM.EventGuid);
                }
            }

            return Json(new { result = true });
        }

        /// <summary>
        /// Discards the pending changes of one event under the token and returns the repository's
        /// code.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult CancelEventEdit(string eventEditData)
        {
            RetCode repoRetCode = default(RetCode);
            ContactEventEditViewModel eventEditVM =
                JsonConvert.DeserializeObject<ContactEventEditViewModel>(
                    eventEditData);

            if (eventEditVM == null)
            {
                throw new NullReferenceException();
            }

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    repoRetCode = contactRepo.EventAction_CancelEventEdit(eventEditVM.EventToken,
                        eventEditVM.EventGuid);
                }
            }

            return Json(new { repoRetCode });
        }

        /// <summary>
        /// Stores an uploaded event image or attachment in the repository's temp store under a
        /// random name and registers it with the staged event. The response carries the new file
        /// Guid and, for images, a preview URL.
        /// </summary>
        [HttpPost]
        public JsonResult UploadEventFiles(Guid eventGuid, Guid eventToken, string fileType)
        {
            string tempStorePath = string.Empty;
            try
            {
                using (WCCDbContext dbContext = new WCCDbContext())
                {
                    using (ContactRepository contactRepo = new ContactRepository(dbContext))
                    {
                        // The temp store folder comes from the repository. An empty path is raised
                        // as an IOException, which the catch below turns into
                        // Err_InvalidateWfilePath.
                        string targetFilePath = contactRepo.GetEventTempStorePath();

                        if (string.IsNullOrEmpty(targetFilePath))
                        {
                            throw new IOException("Invalid File Path");
                        }

                        HttpPostedFileBase file = Request.Files[0];

                        if (file == null)
                        {
                            throw new NullReferenceException();
                        }

                        var fileGuid = Guid.Empty;
                        // The client's original file name is kept for display and download. Only
                        // the stored copy is renamed.
                        var originFilename = Path.GetFileName(file.FileName);

                        var extName = Path.GetExtension(file.FileName);
                        if (!string.IsNullOrEmpty(extName))
                        {
                            extName = extName.ToLower();
                        }

                        // The stored name is a new Guid plus the lowercased extension. For
                        // example, "Photo.JPG" is stored as "<guid>.jpg", so uploads never collide
                        // on name.
                        string filename = Guid.NewGuid().ToString() + extName;

                        tempStorePath = Path.Combine(targetFilePath, filename);


                        file.SaveAs(tempStorePath);

                        var repoRetCode = RetCode.OK;

                        // Only "image" and "attach" register the file. Any other fileType leaves
                        // the file on disk, the code OK and fileGuid empty.
                        switch (fileType)
                        {
                            case "image":
                                repoRetCode = contactRepo.EventAction_AddImage(eventToken,
                                    eventGuid,
                                    tempStorePath, out fileGuid, originFilename);
                                break;
                            case "attach":
                                repoRetCode = contactRepo.EventAction_AddAttachment(eventToken,
                                    eventGuid,
                                    tempStorePath, out fileGuid, originFilename);
                                break;
                            default:
                                break;
                        }

                        // A non-OK registration result is returned as is, and the saved temp file
                        // stays on disk.
                        if (repoRetCode != RetCode.OK)
                        {
                            return Json(new { repoRetCode = repoRetCode });
                        }

                        var url = string.Empty;

                        // Only images get a URL, which the client can use to show them inline.
                        // Attachments are addressed by their fileGuid.
                        if (fileType.Equals("image"))
                        {
                            url = Url.Action(
                                "DownloadTempEventFile",
                                "ContactEdit",
                                new
                                {
                                    eventGuid = eventGuid,
                                    eventToken = eventToken,
                                    fileGuid = fileGuid,
                                    fileType = fileType
                                });
                        }

                        var jsonResult = Json(new
                        {
                            repoRetCode = repoRetCode,
                            eventGuid = eventGuid,
                            extName = extName,
                            fileGuid = fileGuid,
                            originFilename = originFilename,
                            url = url
                        });
                        // The success JSON is sent as text/plain, as UploadFiles does.
                        jsonResult.ContentType = "text/plain";
                        return jsonResult;
                    }
                }
            }
            catch (IOException)
            {
                // Only an IOException removes the partly written temp file. Other exceptions pass
                // through to the caller.
                if (System.IO.File.Exists(tempStorePath))
                {
                    System.IO.File.Delete(tempStorePath);
                }
                return Json(new { repoRetCode = RetCode.Err_InvalidateWfilePath });
            }
        }

        /// <summary>
        /// Serves a file belonging to a staged event. Images get a content type and a random file
        /// name based on their decoded format; attachments keep their original name and are sent as
        /// application/unknown.
        /// </summary>
        [HttpGet]
        public ActionResult DownloadTempEventFile(Guid eventGuid, Guid eventToken, Guid fileGuid,
            string fileType)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    // The file is looked up through the staged event, so the request needs a valid
                    // token and event Guid as well as the file Guid.
                    WCEventField eventData = contactRepo.EventAction_GetRefreshedEvent(eventToken,
                        eventGuid);
                    var filePath = string.Empty;
                    var originFilename = string.Empty;
                    var contentType = "application/unknown";

                    if (eventData == null)
                    {
                        throw new NullReferenceException();
                    }

                    if (fileType.Equals("image"))
                    {
                        var image = eventData.Images.SingleOrDefault(e => e.Guid == fileGuid);
                        if (image == null)
                        {
                            throw new NullReferenceException();
                        }
                        filePath = image.ImageFilePath;

                        // The image is decoded only to read its format. JPEG gives image/jpeg with
                        // a ".jpg" name, PNG gives image/png with a ".png" name, and any other
                        // format keeps application/unknown with no file name.
                        var drawingImg = Image.FromFile(filePath);
                        if (drawingImg != null)
                        {
                            if (drawingImg.RawFormat.Equals(ImageFormat.Jpeg))
                            {
                                contentType = "image/jpeg";
                                originFilename = Guid.NewGuid().ToString() + ".jpg";
                            }
                            else if (drawingImg.RawFormat.Equals(ImageFormat.Png))
                            {
                                contentType = "image/png";
                                originFilename = Guid.NewGuid().ToString() + ".png";
                            }
                            drawingImg.Dispose();
                        }

                    }
                    else if (fileType.Equals("attach"))
                    {
                        var attachment =
                            eventData.Attachments.SingleOrDefault(e => e.Guid == fileGuid);
                        if (attachment == null)
                        {
                            throw new NullReferenceException();
                        }

                        // Attachments are downloaded under the name the user uploaded, not the
                        // Guid name used on disk.
                        originFilename = attachment.OriginFilename;

                        filePath = attachment.AttachedFilePath;
                    }

                    // The stream is opened read-only with read sharing, so several downloads can
                    // read the same file at once. It is handed to the File result instead of being
                    // closed here.
                    FileStream downloadStream = new FileStream(filePath, FileMode.Open,
                        FileAccess.Read, FileShare.Read);

                    return File(downloadStream, contentType, originFilename);

                }
            }
        }

        /// <summary>
        /// Removes one image or attachment from a staged event. A fileType other than "image" or
        /// "attach" changes nothing and returns the RetCode default value.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult DeleteEventFile(Guid eventGuid, Guid eventToken, Guid fileGuid,
            string fileType)
        {
            RetCode repoRetCode = default(RetCode);
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (ContactRepository contactRepo = new ContactRepository(dbContext))
                {
                    if (fileType.Equals("image"))
                    {
                        repoRetCode = contactRepo.EventAction_DeleteImage(eventToken, eventGuid,
                            fileGuid);
                    }
                    else if (fileType.Equals("attach"))
                    {
                        repoRetCode = contactRepo.EventAction_DeleteAttachment(eventToken,
                            eventGuid,
                            fileGuid);
                    }
                }
            }

            return Json(new
            {
                repoRetCode
            });
        }


        #endregion
    }
}
