/*
 * Handles the web service's contact requests. It updates, moves, deletes and copies contacts,
 * reads one or several contacts, lists a category's contacts, reports what changed since a given
 * time (as a full list or a count only, directly or page by page through a cached token), and
 * searches contacts across readable categories. Most entry points open their own WCCDbContext and
 * turn the requested guid into a real category guid with _CheckAndTurnToCategoryGuid, for public,
 * favorite or usual types. They then check read or write permission before touching data. Every
 * PreActionCheck helper records a failure on the result and returns false, and callers return at
 * once, so the first failed check sets the reported code. _FillWSContactResult is the shared step
 * that turns a stored contact into a WSContactResult.
 */
using System;
using System.Net.Http;
using System.Data.Entity;
using System.Linq;

using System.Collections.Generic;

using Newtonsoft.Json;

using WCDatabase.Models;
using WCDatabase.DataModels;
using WCDatabase.Repository;
using System.Linq.Expressions;

using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Category;
using WCWebService.Models.Contact;
using WCWebService.Sessions;

namespace WCWebService.Core.Contact
{
    /// <summary>
    /// Holds no instance fields; methods work only on their arguments, a WCCDbContext and the
    /// session objects they create, so any instance serves as well as another.
    /// </summary>
    class WSContactCore
    {
        /// <summary>
        /// One shared static exception object, thrown by _GetAllCategoryGuids when an ANYTYPE or
        /// USUAL_BY_ANYTYPE scope entry fails guid verification; the same instance is thrown on
        /// every such failure.
        /// </summary>
        private static readonly ArgumentException kScopeInGuidFormatException = new ArgumentException("Invalid Guid format in WSSearchScope.InGuids.");
        // multi operation on contact
        public void DoMultiContactOperations(Guid accountGuid, WSContactOpType opType, WSMultiContactRequest request, WSMultiContactResult result)
        {
            // Each request item gets its own result, stamped with the item's Guid so the client
            // can match answers to requests; results are appended in request order, one per item.
            foreach (var single in request.RequestSet)
            {
                WSContactResult singleResult = new WSContactResult();
                singleResult.Guid = single.Guid;
                try
                {
                    // DoSingleContactOperation opens a separate context per item, so items never
                    // share pending changes and one item's SaveChanges does not wait on the
                    // others.
                    this.DoSingleContactOperation(accountGuid, opType, single, singleResult);
                    result.ResultSet.Add(singleResult);
                }
                catch (Exception ex)
                {
                    // An exception from one item, including the unsupported-operation exception,
                    // is recorded on that item only and the loop goes on, so ResultSet always has
                    // as many entries as RequestSet.
                    singleResult.Failed(ex);
                    result.ResultSet.Add(singleResult);
                }
            }

            // The outer result is marked done even when every item failed; per-item outcomes live
            // only in ResultSet.
            result.Done();
        }

        // do single contact operation
        public void DoSingleContactOperation(Guid accountGuid, WSContactOpType op, WSContactRequest request, WSContactResult result)
        {
            // The context lives for exactly one operation and is disposed on return or exception;
            // the DoContactOperation_ helpers receive it and must not keep it.
            using (var db = new WCCDbContext())
            {
                switch (op)
                {
                    case WSContactOpType.UPDATE:
                        this.DoContactOperation_Update(db, accountGuid, request, result);
                        break;
                    case WSContactOpType.MOVE:
                        this.DoContactOperation_Move(db, accountGuid, request, result);
                        break;
                    case WSContactOpType.DELETE:
                        this.DoContactOperation_Delete(db, accountGuid, request, result);
                        break;
                    case WSContactOpType.COPY:
                        this.DoContactOperation_Copy(db, accountGuid, request, result);
                        break;
                    default:
                        // Reached for any opType outside the four handled values; inside
                        // DoMultiContactOperations this becomes a failed entry instead of aborting
                        // the batch.
                        throw new ArgumentException("Not supported WSContactOpType.");
                }
            }
        }

        // pre-action check common functions
        private bool PreActionCheck_InfoParameter<T>(IWSParameterCheck info, T result, string infoName) where T : WSResult
        {
            // Both a null info object and one whose IsValidInputParameter returns false give
            // CLIENT_ERR_INVALID_INPUT_PARAM; for infoName "DoUpdate" the message reads "The
            // DoUpdate parameter is invalid. Please check it."
            if (info == null || info.IsValidInputParameter() == false)
            {
                result.Failed(WSRetCode.CLIENT_ERR_INVALID_INPUT_PARAM, "The " + infoName + " parameter is invalid. Please check it.");
                return false;
            }
            return true;
        }

        private bool PreActionCheck_CategoryPermission<T>(WCCDbContext db, Guid accountGuid, Guid categoryGuid, WCCPermissionType permission, T result) where T : WSResult
        {
            var permissionRepo = new PermissionRepository(db);
            // Any RetCode other than SUCCESS, whatever its cause, is reported as
            // CLIENT_ERR_NO_PERMISSION, with the permission enum's name appended to the message.
            var retCode = permissionRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, permission);
            if (retCode != RetCode.SUCCESS)
            {
                result.Failed(WSRetCode.CLIENT_ERR_NO_PERMISSION, "No permission to access category. Failed to check " + permission.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the category guid is passed to IsCategoryExist, with no account. The error code and
        /// message are parameters so that Move can report a missing source and a missing
        /// destination category with different codes.
        /// </summary>
        private bool PreActionCheck_CategoryExist<T>(WCCDbContext db, Guid categoryGuid, T result, WSRetCode errRetCode = WSRetCode.DB_CATEGORY_NOT_FOUND, string errMsg = "Failed to find the category") where T : WSResult
        {
            var categoryRepo = new CategoryRepository(db);
            // verify if the category belongs to this account
            bool isExist = categoryRepo.IsCategoryExist(categoryGuid);
            if (!isExist)
            {
                result.Failed(errRetCode, errMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Optimistic concurrency check: passes when info is null or asks to ignore the version;
        /// otherwise the client's RowVersion must equal the stored one exactly (ordinal,
        /// case-sensitive string comparison), so any differing character fails with
        /// DB_MODEL_ROW_VERSION_INVALID.
        /// </summary>
        private bool PreActionCheck_RowVersion<T>(IWSRowVersion info, string rowVersion, T result) where T : WSResult
        {
            // if rowVersion is not assigned, then ignore rowVersion.
            if (info == null || info.IgnoreRowVersion == true)
            {
                return true;
            }

            // string.Equals on two strings treats two nulls as equal, so a null client version
            // matches a null stored version.
            if (info.IgnoreRowVersion == false && string.Equals(info.RowVersion, rowVersion) == false)
            {
                result.Failed(WSRetCode.DB_MODEL_ROW_VERSION_INVALID, "Invalid RowVersion. The record was updated or deleted.");
                return false;
            }

            return true;
        }

        // single operation on contact
        private void DoContactOperation_Update(WCCDbContext db, Guid accountGuid, WSContactRequest request, WSContactResult result)
        {
            // Update runs its checks in a fixed order: input parameter, guid format, contact
            // exists, its category exists, write permission on that category, row version. Only
            // then does it copy the client fields onto the loaded entity and save.
            WSUpdateContactInfo info = request.DoUpdate;
            if (this.PreActionCheck_InfoParameter(info, result, "DoUpdate") == false)
            {
                return;
            }

            var permissionRepo = new PermissionRepository(db);

            var repo = new ContactRepository(db);
            // The log handler is attached to this repository instance before Update runs, so the
            // log events raised while updating go to WSSystemLogCore.DoPostAction.
            repo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

            // verify if the contact exist
            Guid cntGuid;
            // VerifyGuid receives the result and the caller returns without setting a failure of
            // its own, so a bad guid string is recorded on the result by VerifyGuid.
            if (request.Guid.VerifyGuid(result, out cntGuid) == false)
            {
                return;
            }

            WCContact contact = repo.GetByGuid(cntGuid);
            if (contact == null)
            {
                result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact.");
                return;
            }

            // The category checked is the one stored on the contact, not one supplied by the
            // client, so a client cannot pick the category used for the permission test.
            if (this.PreActionCheck_CategoryExist(db, contact.CategoryGuid, result) == false)
            {
                return;
            }

            // Write permission is required on the contact's current category; a read-only account
            // stops here with CLIENT_ERR_NO_PERMISSION before any field is changed.
            if (this.PreActionCheck_CategoryPermission(db, accountGuid, contact.CategoryGuid, WCCPermissionType.WRITE_READ_CREATE_UPADTE_DELET, result) == false)
            {
                return;
            }

            // verify RowVersion
            if (this.PreActionCheck_RowVersion(info, contact.RowVersion, result) == false)
            {
                return;
            }

            // update to db
            info.Contact.UpdateToWCContact(contact);

            // Any non-success code from Update is reported as a generic UNKNOWN failure; in that
            // case the method returns before SaveChanges.
            RetCode retCode = repo.Update(contact, true, accountGuid);

            if (retCode != RetCode.SUCCESS)
            {
                result.Failed(WSRetCode.UNKNOWN, "Failed to update contact. Try again later.");
                return;
            }

            // SaveChanges is reached only after the repository reports success, and the context is
            // disposed soon after, so changes left pending by a failed path are dropped.
            db.SaveChanges();

            // The result is filled by reading the contact back after saving, so the response shows
            // the stored state rather than the request's values.
            _FillWSContactResult(info.ResultType, contact.Guid, result, db);

            result.Done();

        }

        /// <summary>
        /// Move loads the contact twice: GetByGuidForContact supplies IsDelete for the deletion
        /// check, and GetByGuid supplies the CategoryGuid used to validate the source. Both loads
        /// must succeed. Write permission is needed on the source and on the destination, and both
        /// categories must exist.
        /// </summary>
        private void DoContactOperation_Move(WCCDbContext db, Guid accountGuid, WSContactRequest request, WSContactResult result)
        {
            WSMoveContactInfo info = request.DoMove;
            if (this.PreActionCheck_InfoParameter(info, result, "DoMove") == false)
            {
                return;
            }

            // verify if the contact exist
            Guid cntGuid;
            if (request.Guid.VerifyGuid(result, out cntGuid) == false)
            {
                return;
            }

            var repo = new ContactRepository(db);
            // A deleted contact still loads here and is rejected with DB_MODEL_IS_DELETED rather
            // than DB_CONTACT_NOT_FOUND.
            WCDatabase.Models.Contact contactForContact = repo.GetByGuidForContact(cntGuid);
            if (contactForContact == null)
            {
                result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact.");
                return;
            }

            if (contactForContact.IsDelete == true)
            {
                result.Failed(WSRetCode.DB_MODEL_IS_DELETED, "The contact has been deleted.");
                return;
            }

            WCContact contact = repo.GetByGuid(cntGuid);
            if (contact == null)
            {
                result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact.");
                return;
            }

            Guid fromCateGuid;
            if (info.FromCategoryGuid.VerifyGuid(result, out fromCateGuid) == false)
            {
                return;
            }

            Guid toCateGuid;
            if (info.ToCategoryGuid.VerifyGuid(result, out toCateGuid) == false)
            {
                return;
            }

            // verify if the from category match
            if (contact.CategoryGuid.Equals(fromCateGuid) == false)
            {
                result.Failed(WSRetCode.DB_CONTACT_FROM_CATEGORY_NOT_FOUND, "Failed to move contact. The source category guid is invalid.");
                return;
            }

            if (this.PreActionCheck_CategoryExist(db, fromCateGuid, result, WSRetCode.DB_CONTACT_FROM_CATEGORY_NOT_FOUND, "The source category is not found.") == false)
            {
                return;
            }

            // At this point contact.CategoryGuid equals fromCateGuid, so this call and the next
            // one test write permission on the same category.
            if (this.PreActionCheck_CategoryPermission(db, accountGuid, contact.CategoryGuid, WCCPermissionType.WRITE_READ_CREATE_UPADTE_DELET, result) == false)
            {
                return;
            }

            if (this.PreActionCheck_CategoryPermission(db, accountGuid, fromCateGuid, WCCPermissionType.WRITE_READ_CREATE_UPADTE_DELET, result) == false)
            {
                return;
            }

            // The destination gets its own error code, DB_CONTACT_TO_CATEGORY_NOT_FOUND, so
            // clients can tell a bad destination from a bad source.
            if (this.PreActionCheck_CategoryExist(db, toCateGuid, result, WSRetCode.DB_CONTACT_TO_CATEGORY_NOT_FOUND, "The destination category is not found.") == false)
            {
                return;
            }

            if (this.PreActionCheck_CategoryPermission(db, accountGuid, toCateGuid, WCCPermissionType.WRITE_READ_CREATE_UPADTE_DELET, result) == false)
            {
                return;
            }

            var cateRepo = new CategoryRepository(db);
            cateRepo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

            // The destination has just passed the existence check, so this lookup is expected to
            // return a category.
            ContactCategory toCate = cateRepo.GetByGuid(toCateGuid);
            RetCode addRet = cateRepo.AddContactToCategory(toCate, cntGuid);
            if (addRet == RetCode.SUCCESS)
            {
                db.SaveChanges();
                // Move keeps the contact's guid, so the result is filled from cntGuid; its
                // CategoryGuid is read back after SaveChanges.
                _FillWSContactResult(info.ResultType, cntGuid, result, db);
                result.Done();
            }
            else
            {
                // On failure nothing in this method calls SaveChanges.
                result.Failed(WSRetCode.UNKNOWN, "Failed to move contact to dest category");
            }

        }

        /// <summary>
        /// Delete is idempotent: a contact already marked deleted is reported as done without
        /// permission or row version checks, so repeating a delete request succeeds.
        /// </summary>
        private void DoContactOperation_Delete(WCCDbContext db, Guid accountGuid, WSContactRequest request, WSContactResult result)
        {
            WSDeleteContactInfo info = request.DoDelete;
            if (this.PreActionCheck_InfoParameter(info, result, "DoDelete") == false)
            {
                return;
            }

            Guid cntGuid;
            if (request.Guid.VerifyGuid(result, out cntGuid) == false)
            {
                return;
            }

            var repo = new ContactRepository(db);
            repo.EventAddSystemLog += WSSystemLogCore.DoPostAction;
            // The contact is loaded before the deleted-state check, but its null case is tested
            // only after that check, so an already deleted contact reaches Done even if this
            // returns null.
            WCContact contact = repo.GetByGuid(cntGuid);

            // check if deleted.
            RetCode isDeleted = repo.IsContactDeleted(cntGuid);
            // A SUCCESS answer from IsContactDeleted means the contact is already deleted; the
            // result is marked done with an explanatory message instead of an error.
            if (isDeleted == RetCode.SUCCESS)
            {
                result.Done("The contact was deleted.");
                return;
            }

            // Either a missing entity or a DB_MODEL_NOT_FOUND answer gives DB_CONTACT_NOT_FOUND;
            // other non-success answers with a loaded entity go on to the permission check.
            if (contact == null || isDeleted == RetCode.DB_MODEL_NOT_FOUND)
            {
                result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact.");
                return;
            }

            if (this.PreActionCheck_CategoryPermission(db, accountGuid, contact.CategoryGuid, WCCPermissionType.WRITE_READ_CREATE_UPADTE_DELET, result) == false)
            {
                return;
            }

            // verify RowVersion
            if (this.PreActionCheck_RowVersion(info, contact.RowVersion, result) == false)
            {
                return;
            }

            // passed
            repo.Delete(cntGuid, null);
            // The delete is saved in the same context; on success the result carries no contact
            // data, only the done status.
            db.SaveChanges();

            result.Done();
        }

        /// <summary>
        /// Unlike the category check, this asks the repository for a bool about the account's
        /// rights on the contact itself, so no category guid is needed.
        /// </summary>
        private bool PreActionCheck_ContactPermission<T>(WCCDbContext db, Guid accountGuid, Guid contactGuid, WCCPermissionType permission, T result) where T : WSResult
        {
            var permissionRepo = new PermissionRepository(db);
            if (permissionRepo.CheckIfAccountHasPermissionByContact(accountGuid, contactGuid, permission) == false)
            {
                result.Failed(WSRetCode.CLIENT_ERR_NO_PERMISSION, "No permission to access contact. Failed to check " + permission.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copy needs READ on the source contact and write permission on the destination category.
        /// The destination may be given as a public, favorite or usual guid and is resolved through
        /// _CheckAndTurnToCategoryGuid before any contact lookup.
        /// </summary>
        private void DoContactOperation_Copy(WCCDbContext db, Guid accountGuid, WSContactRequest request, WSContactResult result)
        {
            WSCopyContactInfo info = request.DoCopy;
            if (this.PreActionCheck_InfoParameter(info, result, "DoCopy") == false)
            {
                return;
            }

            Guid cntGuid;
            if (request.Guid.VerifyGuid(result, out cntGuid) == false)
            {
                return;
            }

            Guid toCateGuid;
            if (info.ToCategoryGuid.VerifyGuid(result, out toCateGuid) == false)
            {
                return;
            }

            Guid realCategoryGuid;
            // For a PUBLIC type the destination is checked for existence; for FAVORITE and USUAL
            // the repository maps the client guid to the real category guid used from here on.
            if (_CheckAndTurnToCategoryGuid(db, accountGuid, toCateGuid, info.Type, result, out realCategoryGuid) == false)
            {
                return;
            }

            var repo = new ContactRepository(db);
            var toCateRepo = new CategoryRepository(db);

            repo.EventAddSystemLog += WSSystemLogCore.DoPostAction;
            toCateRepo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

            WCDatabase.Models.Contact contact = repo.GetByGuidForContact(cntGuid);
            if (contact == null)
            {
                result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact by guid. " + cntGuid.ToString("N"));
                return;
            }

            if (contact.IsDelete == true)
            {
                result.Failed(WSRetCode.DB_MODEL_IS_DELETED, "The contact has been deleted.");
                return;
            }

            // Read access is checked on the contact itself, so a contact readable through any of
            // the account's categories can be copied.
            if (this.PreActionCheck_ContactPermission(db, accountGuid, cntGuid, WCCPermissionType.READ, result) == false)
            {
                return;
            }


            if (this.PreActionCheck_CategoryPermission(db, accountGuid, realCategoryGuid, WCCPermissionType.WRITE_READ_CREATE_UPADTE_DELET, result) == false)
            {
                return;
            }

            // copy it to the category.
            Guid newContactGuid = new Guid();
            // newContactGuid starts as Guid.Empty and is replaced by the out value; only the
            // SUCCESS branch uses it.
            var copyRet = repo.CopyContactToCategory(cntGuid, realCategoryGuid, accountGuid, out newContactGuid);
            if (copyRet == RetCode.SUCCESS)
            {
                // Math.Max compares the enum's integer values, so a requested value below
                // FILL_OP_RESULT_INFO (for example 0) is raised to FILL_OP_RESULT_INFO and a
                // larger value is kept as it is; the filled result describes the new copy, not the
                // source.
                var resultType = (WSContactResultType)Math.Max((int)WSContactResultType.FILL_OP_RESULT_INFO, (int)info.ResultType);
                _FillWSContactResult(resultType, newContactGuid, result, db);
                result.Done();
            }
            else if (copyRet == RetCode.DB_MODEL_IS_DELETED)
            {
                // DB_MODEL_IS_DELETED from the copy is reported to the client as an input
                // parameter error.
                result.Failed(WSRetCode.CLIENT_ERR_INVALID_INPUT_PARAM, "Failed to copy contacts.");
            }
            else
            {
                result.Failed(WSRetCode.UNKNOWN_ERR, "Unexpected errors about copy contact to category." + copyRet.ToString());
            }
        }

        /// <summary>
        /// Reads one contact with its own context. Missing and deleted contacts give different
        /// codes, and READ is checked on the contact itself. There is no Done call in this method
        /// because _FillWSContactResult finishes the result, with opType choosing which parts are
        /// filled.
        /// </summary>
        public void GetSingleContact(Guid accountGuid, WSContactResultType opType, Guid cntGuid, WSContactResult result)
        {
            using (var db = new WCCDbContext())
            {
                var repo = new ContactRepository(db);

                WCDatabase.Models.Contact dbContact = repo.GetByGuidForContact(cntGuid);
                // A deleted contact still exists in storage, so the null test and the IsDelete
                // test report distinct failures.
                if (dbContact == null)
                {
                    result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact in this category.");
                    return;
                }
                else if (dbContact.IsDelete == true)
                {
                    result.Failed(WSRetCode.DB_MODEL_IS_DELETED, "The contact has been deleted.");
                    return;
                }

                var PermissionRepo = new PermissionRepository(db);
                // The permission check comes after the existence checks, so an account without
                // rights still learns whether a guid exists or is deleted.
                bool isAllow = PermissionRepo.CheckIfAccountHasPermissionByContact(accountGuid, cntGuid, WCCPermissionType.READ);
                if (isAllow == false)
                {
                    result.Failed(WSRetCode.CLIENT_ERR_NO_PERMISSION, "The account has no READ permission to this contact.");
                    return;
                }               

                // opType is passed straight through; for example FILL_OP_RESULT_INFO alone fills
                // Info and leaves Detail unset.
                _FillWSContactResult(opType, cntGuid, result, db);
            }
        }

        /// <summary>
        /// Maps a stored contact to a single category guid for the response. With no category map
        /// it returns WSGuid.Empty; with several maps the choice depends on the order of
        /// CategorySet.
        /// </summary>
        private static WSGuid _GetContactCategoryGuid(WCDatabase.Models.Contact dbContact)
        {
            // Because the category set from the port may be more than one (a bug),
            // here we just get one.
            ContactCategoryMap catMap = dbContact.CategorySet.FirstOrDefault();
            // A contact with no category map gives WSGuid.Empty rather than null, so callers
            // always get a WSGuid object.
            if (catMap == null)
            {
                return WSGuid.Empty;
            }

            return new WSGuid(catMap.CategoryGuid);
        }

        /// <summary>
        /// Shared result builder for Update, Move, Copy, reads, lists and searches. It reloads the
        /// contact by guid in the given context, copies base entry fields and SHA1, then adds Info
        /// and Detail according to independent flags. It always ends with Done("Success") when the
        /// contact is found.
        /// </summary>
        private static void _FillWSContactResult(WSContactResultType type, Guid contactGuid, WSContactResult result, WCCDbContext db)
        {
            var contactRepo = new ContactRepository(db);

            WCDatabase.Models.Contact contact = contactRepo.GetByGuidForContact(contactGuid);
            result.CategoryGuid = _GetContactCategoryGuid(contact);
            result.Type = type;

            if (contact == null)
            {
                result.Failed(WSRetCode.DB_CONTACT_NOT_FOUND, "Failed to find the contact.");
                return;
            }

            // Base fields come from the stored contact through UpdateToWSBaseEntry; SHA1 is
            // computed from the same entity.
            contact.UpdateToWSBaseEntry(result);

            // SHA1
            result.SHA1 = contact.GetSHA1();
            // HasFlag tests bits, so a type carrying both FILL_OP_RESULT_INFO and
            // FILL_OP_RESULT_DETAIL fills both parts, and a type with neither bit returns only
            // base fields, SHA1 and category.
            if (type.HasFlag(WSContactResultType.FILL_OP_RESULT_INFO))
            {
                // get contact info
                var contactInfo = new WSContactInfo();
                contactInfo.FillWith(contact);

                result.Info = contactInfo;
            }

            // Detail needs the WCContact form of the contact, so this branch queries again with
            // GetByGuid in the same context.
            if (type.HasFlag(WSContactResultType.FILL_OP_RESULT_DETAIL))
            {
                // get the contact detail.
                WCContact dbContact = contactRepo.GetByGuid(contactGuid);

                WSContact wsContact = dbContact.ToWSContact();
                result.Detail = wsContact;
            }

            // Marks the result successful last, after any Info or Detail has been attached.
            result.Done("Success");
        }

        /// <summary>
        /// Batch read: a null or empty GuidList fails the whole request. Otherwise each guid gets
        /// its own result, and each valid one is read through GetSingleContact, which opens its own
        /// context.
        /// </summary>
        public void GetContacts(Guid accountGuid, WSContactResultType opType, WSMultiGuidRequest request, WSMultiContactResult result)
        {
            // An empty list is rejected like a null one, so a successful batch always answers at
            // least one guid.
            if (request == null || request.GuidList == null || request.GuidList.Any() == false)
            {
                result.Failed(WSRetCode.CLIENT_ERR_INVALID_INPUT_PARAM, "Invalid request parameters.");
                return;
            }

            foreach (var guid in request.GuidList)
            {
                var singleResult = new WSContactResult();
                Guid cntGuid;
                // An unparsable guid leaves the failure set by VerifyGuid on its result, which is
                // still added, so results stay one per requested guid.
                if (guid.VerifyGuid(singleResult, out cntGuid))
                {
                    this.GetSingleContact(accountGuid, opType, cntGuid, singleResult);
                }

                // Every item's result is added whatever its outcome; the outer Done below does not
                // reflect item failures.
                result.ResultSet.Add(singleResult);
            }

            result.Done();
        }

        /// <summary>
        /// Lists one page of a category's contacts. It resolves the request guid to a real
        /// category, requires READ, fills ordering and paging from the request, queries the
        /// matching contact guids and builds one result per guid. The result also reports the
        /// category's last contact-modified time and the total count.
        /// </summary>
        public void GetContactList(Guid accountGuid, WSContactListRequest request, WSContactListResult result)
        {
            Guid reqGuid;
            if (request.Guid.VerifyGuid(result, out reqGuid) == false)
            {
                return;
            }

            using (var db = new WCCDbContext())
            {
                // check if the category type
                Guid curCateGuid;
                // This method opens its own context, so category resolution, permission, listing
                // and the category timestamp all read through the same context.
                if (_CheckAndTurnToCategoryGuid(db, accountGuid, reqGuid, request.CategoryType, result, out curCateGuid) == false)
                {
                    return;
                }

                var permissionRepo = new PermissionRepository(db);
                var retCode = permissionRepo.CheckIfAccountHasPermission(accountGuid, curCateGuid, WCCPermissionType.READ);
                if (retCode != RetCode.SUCCESS)
                {
                    result.Failed(WSRetCode.CLIENT_ERR_NO_PERMISSION, "The account has no READ permission to this category.");
                    return;
                }

                var repo = new ContactListRepository(db);

                WCContactSummaryOrder order = null;
                WCContactSummaryPageInfo pageInfo = null;
                // FillPageInfo creates the order and page objects that go to the repository;
                // pageInfo is read again after the query to get Total.
                request.PageInfo.FillPageInfo(out order, out pageInfo);

                WCContactIndexInfo indexInfo = null;
                // IndexInfo is optional; when it is null, indexInfo stays null in the repository
                // call.
                if (request.IndexInfo != null)
                {
                    request.IndexInfo.FillIndexInfo(out indexInfo);
                }

                // The two null arguments fill the date range and query condition slots that
                // DoSearchContact fills, so listing here carries no condition.
                var cntGuids = repo.GetGuidByCategoryGuid(accountGuid, curCateGuid, null, null, order, pageInfo, indexInfo);

                foreach (var guid in cntGuids)
                {
                    WSContactResult singleResult = new WSContactResult();
                    _FillWSContactResult(request.ContactType, guid, singleResult, db);

                    result.ResultSet.Add(singleResult);
                }

                // The echoed Guid is the client's request guid, which may be a favorite or usual
                // guid, while the timestamp below comes from the resolved category.
                result.Guid = request.Guid;
                result.Type = request.CategoryType;

                // get the latest modified time
                var cateRepo2 = new CategoryRepository(db);
                ContactCategory dbCategory = cateRepo2.GetByGuid(curCateGuid);
                // The category was confirmed by _CheckAndTurnToCategoryGuid, and for public types
                // by an existence check, before this lookup.
                result.ContactModifiedTimeUTC = new WSDateTime(dbCategory.ContactModifiedTimeUTC);

                // Total comes from the same pageInfo object handed to the repository, so it holds
                // whatever count the repository wrote there.
                result.Total = pageInfo.Total;

                result.Done();
            }
        }

        /// <summary>
        /// Turns a client guid into a real category guid. For PUBLIC the guid is a category and
        /// must exist. For FAVORITE and USUAL it names one of the account's favorite or usual
        /// entries, which the matching repository maps to its category. Other values throw instead
        /// of failing the result.
        /// </summary>
        private bool _CheckAndTurnToCategoryGuid<T>(WCCDbContext db, Guid accountGuid, Guid reqGuid, WSCategoryTypeEnum categoryType, T result, out Guid currentCategoryGuid) where T : WSResult
        {
            if (categoryType == WSCategoryTypeEnum.PUBLIC)
            {
                // The out value is set before the existence check, so it holds the request guid
                // even when false is returned.
                currentCategoryGuid = reqGuid;
                var cateRepo = new CategoryRepository(db);

                bool isExist = cateRepo.IsCategoryExist(reqGuid);
                if (isExist == false)
                {
                    result.Failed(WSRetCode.DB_CATEGORY_NOT_FOUND, "Failed to find public category with guid.");
                    return false;
                }

                return true;
            }
            else if (categoryType == WSCategoryTypeEnum.FAVORITE)
            {
                // The favorite lookup is keyed by account, so a favorite guid that belongs to
                // another account is reported as DB_CATEGORY_NOT_FOUND when the repository does
                // not return SUCCESS.
                var favRepo = new FavoriteCategoryV11Repository(db);
                var retCode = favRepo.GetCategoryGuid(accountGuid, reqGuid, out currentCategoryGuid);
                if (retCode == RetCode.SUCCESS)
                {
                    return true;
                }
                else
                {
                    result.Failed(WSRetCode.DB_CATEGORY_NOT_FOUND, "Failed to find category from favorite category guid.");
                    return false;
                }
            }
            else if (categoryType == WSCategoryTypeEnum.USUAL)
            {
                var usualRepo = new UsualCategoryRepository(db);
                var retCode = usualRepo.GetCategoryGuid(accountGuid, reqGuid, out currentCategoryGuid);
                if (retCode == RetCode.SUCCESS)
                {
                    return true;
                }
                else
                {
                    result.Failed(WSRetCode.DB_CATEGORY_NOT_FOUND, "Failed to find category from ususal category guid.");
                    return false;
                }
            }

            // This is an exception, not a failed result. With the single-string constructor of
            // ArgumentOutOfRangeException the text becomes the parameter name.
            throw new ArgumentOutOfRangeException("Unsupported category type.");

        }


        /// <summary>
        /// Copies the page number, page size, query type and the from/to window actually used into
        /// the result, so the client can see which window a page covers.
        /// </summary>
        public void FillPageInfoToResult(_PageInfo pageInfo, WSPageModifiedDataRequest request, WSPageModifiedResult result)
        {
            result.PageNum = pageInfo.Page;
            result.NumPerPage = pageInfo.NumInPage;
            result.QueryType = request.QueryType;
            result.FromDateTimeUTC = new WSDateTime(pageInfo.From);
            result.ToDateTimeUTC = new WSDateTime(pageInfo.To);
        }

        /// <summary>
        /// Reports changes in one category since FromModifiedTimeUTC. Sources are modified
        /// contacts, images of non-deleted contacts, and contacts moved into the category. In FULL
        /// mode it returns one entry per change and the count; in other modes it returns the count
        /// and category info with ResultSet set to null. Returns false when guid parsing, category
        /// resolution or the READ check fails.
        /// </summary>
        public bool FillModifiedResults(Guid accountGuid, WSModifiedDataRequest request, WSModifiedResult result)
        {
            Guid categoryGuid;
            if (request.Guid.VerifyGuid(result, out categoryGuid) == false)
            {
                return false;
            }

            long resultCount = 0;

            // Only FULL builds entries; other modes still walk the same data to count it.
            bool isQueryAll = (request.Mode == WSModifiedDataRequestMode.FULL);

            using (var db = new WCCDbContext())
            {
                // accountGuid, requestGuid
                // permission
                // currentCateGuid

                Guid curCateGuid;
                bool ret = this._CheckAndTurnToCategoryGuid(db, accountGuid, categoryGuid, request.Type, result, out curCateGuid);
                if (ret == false)
                {
                    return false;
                }

                // check permission
                if (this.PreActionCheck_CategoryPermission(db, accountGuid, curCateGuid, WCCPermissionType.READ, result) == false)
                {
                    return false;
                }


                var cntListRepo = new ContactListRepository(db);
                var fromTime = request.DateRange.FromModifiedTimeUTC.ToDateTime();
                // 1. get all modified contact after fromTime
                //   1.1 contact
                //   1.2 contact image
                List<WCDatabase.Models.Contact> cntSet = cntListRepo.GetModifiedByCategoryGuid(accountGuid, curCateGuid, fromTime);

                // A null list from the repository is treated as an empty one, so the loops below
                // need no null checks.
                if (cntSet == null)
                {
                    cntSet = new List<WCDatabase.Models.Contact>();
                }

                // fill all results
                foreach (var cnt in cntSet)
                {
                    // Example in FULL mode: a contact modified after fromTime with two images, one
                    // of them modified after fromTime, plus one move event into the category,
                    // gives ResultCount 3 and three ResultSet entries.
                    if (cnt.ModifiedTimeUTC >= fromTime)
                    {
                        ++resultCount;

                        if (isQueryAll == false)
                        {
                            continue;
                        }

                        WSModifiedInfo cntResult;
                        WSModifiedContactInfo cntInfo;
                        // Contact
                        ToModifiedInfo_Contact(cnt, out cntResult, out cntInfo);
                        cntInfo.Status = cnt.IsDelete ? WSModifiedContactStatus.DELETED : WSModifiedContactStatus.MODIFIED;

                        result.ResultSet.Add(cntResult);
                    }

                    // Images are examined only for contacts not marked deleted.
                    if (cnt.IsDelete == false)
                    {
                        // ContactImage
                        if (cnt.ImageSet.Any(img => img.ModifiedTimeUTC >= fromTime))
                        {
                            // The Any check above skips this loop when no image qualifies; the
                            // same time test is repeated per image to pick which ones to report.
                            foreach (var img in cnt.ImageSet)
                            {
                                if (img.ModifiedTimeUTC >= fromTime)
                                {
                                    ++resultCount;

                                    if (isQueryAll == false)
                                    {
                                        continue;
                                    }

                                    WSModifiedInfo cntImgResult;
                                    // Contact
                                    ToModifiedInfo_ContactImage(img, out cntImgResult);

                                    result.ResultSet.Add(cntImgResult);
                                }
                            }
                        }
                    }
                }

                // 1.3 move from other cate
                var eventCateRepo = new EventCategoryRepository(db);
                // Move events since fromTime are turned into their contacts; a contact both
                // modified and moved in can produce one entry from each loop.
                var moveCnts = eventCateRepo.GetEvents(curCateGuid, fromTime).Select(obj => obj.Contact).ToList();

                foreach (var moveCnt in moveCnts)
                {
                    // Every move event counts once, with no time test on the contact itself, since
                    // GetEvents already takes fromTime.
                    ++resultCount;

                    if (isQueryAll == false)
                    {
                        continue;
                    }

                    WSModifiedInfo moveCntResult;
                    WSModifiedContactInfo moveCntInfo;
                    // Contact
                    ToModifiedInfo_Contact(moveCnt, out moveCntResult, out moveCntInfo);
                    moveCntInfo.Status = WSModifiedContactStatus.JUSTMOVED;

                    result.ResultSet.Add(moveCntResult);
                }

                // 2. Fill the category information.
                FillCatetoryInfo(db, accountGuid, curCateGuid, result);

                result.ResultCount = resultCount;

                // Count-only mode drops the collection entirely, so clients get ResultCount and
                // category info but no ResultSet.
                if (isQueryAll == false)
                {
                    result.ResultSet = null;
                }

                result.Done();

                return true;
            }

        }

        /// <summary>
        /// Runs FillModifiedResults for each request independently and always returns true; a
        /// failed item shows only in its own result, which is still added.
        /// </summary>
        public bool FillMultiModifiedResults(Guid accountGuid, WSMultiModifiedDataRequest request, WSMultiModifiedResult result)
        {
            foreach (var requestSingle in request.RequestSet)
            {
                WSModifiedResult resultSingle = new WSModifiedResult();

                this.FillModifiedResults(accountGuid, requestSingle, resultSingle);

                result.ResultSet.Add(resultSingle);
            }

            result.Done();
            return true;
        }

        /// <summary>
        /// Adds the resolved category's guid and last contact-modified time to a modified-data
        /// result. If the account also has that category as a usual or favorite entry, it adds that
        /// entry's guid too; otherwise those fields stay unset.
        /// </summary>
        private static void FillCatetoryInfo(WCCDbContext db, Guid accountGuid, Guid categoryGuid, IWSModifiedResult result)
        {
            var cateRepo = new CategoryRepository(db);
            var dbCategory = cateRepo.GetByGuid(categoryGuid);

            // The guid written is the real category guid, not the usual or favorite guid the
            // client may have sent.
            result.Guid = new WSGuid(categoryGuid);
            result.ContactModifiedTimeUTC = new WSDateTime(dbCategory.ContactModifiedTimeUTC);

            Guid usualGuid = new Guid();
            var usualRepo = new UsualCategoryRepository(db);
            // The out guid is used only when the repository reports that such an entry exists.
            if (usualRepo.IsExistByCategoryGuid(accountGuid, categoryGuid, out usualGuid))
            {
                result.UsualCategoryGuid = new WSGuid(usualGuid);
            }

            Guid favGuid = new Guid();
            var favRepo = new FavoriteCategoryV11Repository(db);
            if (favRepo.IsExistByCategoryGuid(accountGuid, categoryGuid, out favGuid))
            {
                result.FavoriteCategoryGuid = new WSGuid(favGuid);
            }
        }

        /// <summary>
        /// Builds a CONTACTEVENT entry carrying the event's guid, modification time, owning contact
        /// and deleted flag.
        /// </summary>
        private static void ToModifiedInfo_ContactEvent(ContactEvent cntEvt, out WSModifiedInfo cntEvtResult)
        {
            cntEvtResult = new WSModifiedInfo();
            cntEvtResult.Guid = new WSGuid(cntEvt.Guid);
            cntEvtResult.Type = WSModifiedType.CONTACTEVENT;
            cntEvtResult.ModifiedTimeUTC = new WSDateTime(cntEvt.ModifiedTimeUTC);

            WSModifiedContactEventInfo cntEvtInfo = new WSModifiedContactEventInfo();
            cntEvtInfo.ContactGuid = new WSGuid(cntEvt.ContactGuid);
            cntEvtInfo.IsDeleted = cntEvt.IsDelete;

            cntEvtResult.ContactEventInfo = cntEvtInfo;
        }

        /// <summary>
        /// Goes through the ContactEvent navigation property to reach the contact guid, so that
        /// event must be loadable from the image.
        /// </summary>
        private static void ToModifiedInfo_ContactEventImage(ContactEventImage cntEvtImg, out WSModifiedInfo cntEvtImgResult)
        {
            cntEvtImgResult = new WSModifiedInfo();
            cntEvtImgResult.Guid = new WSGuid(cntEvtImg.Guid);
            cntEvtImgResult.Type = WSModifiedType.CONTACTEVENTIMG;
            cntEvtImgResult.ModifiedTimeUTC = new WSDateTime(cntEvtImg.ModifiedTimeUTC);

            WSModifiedContactEventImageInfo cntEvtImgInfo = new WSModifiedContactEventImageInfo();
            cntEvtImgInfo.ContactGuid = new WSGuid(cntEvtImg.ContactEvent.ContactGuid);
            cntEvtImgInfo.ContactEventGuid = new WSGuid(cntEvtImg.ContactEventGuid);
            cntEvtImgInfo.IsDeleted = cntEvtImg.IsDelete;

            cntEvtImgResult.ContactEventImageInfo = cntEvtImgInfo;
        }

        private static void ToModifiedInfo_ContactEventAttachment(ContactEventAttachment cntEvtAttach, out WSModifiedInfo cntEvtAttachResult)
        {
            cntEvtAttachResult = new WSModifiedInfo();
            cntEvtAttachResult.Guid = new WSGuid(cntEvtAttach.Guid);
            cntEvtAttachResult.Type = WSModifiedType.CONTACTEVENTATTACH;
            cntEvtAttachResult.ModifiedTimeUTC = new WSDateTime(cntEvtAttach.ModifiedTimeUTC);

            WSModifiedContactEventAttachmentInfo cntEvtAttachInfo = new WSModifiedContactEventAttachmentInfo();
            cntEvtAttachInfo.ContactGuid = new WSGuid(cntEvtAttach.ContactEvent.ContactGuid);
            cntEvtAttachInfo.ContactEventGuid = new WSGuid(cntEvtAttach.ContactEventGuid);
            cntEvtAttachInfo.IsDeleted = cntEvtAttach.IsDelete;

            cntEvtAttachResult.ContactEventAttachmentInfo = cntEvtAttachInfo;
        }

        /// <summary>
        /// Builds a CONTACTIMG entry with created, modified and upload times, row version, owning
        /// contact, deleted flag, SHA1 and the converted image type.
        /// </summary>
        private static void ToModifiedInfo_ContactImage(ContactImage cntImg, out WSModifiedInfo cntImgResult)
        {
            cntImgResult = new WSModifiedInfo();
            cntImgResult.Guid = new WSGuid(cntImg.Guid);
            cntImgResult.Type = WSModifiedType.CONTACTIMG;
            cntImgResult.CreatedTimeUTC = new WSDateTime(cntImg.CreatedTimeUTC);
            cntImgResult.ModifiedTimeUTC = new WSDateTime(cntImg.ModifiedTimeUTC);
            cntImgResult.UploadTimeUTC = new WSDateTime(cntImg.UploadTimeUTC);
            cntImgResult.RowVersion = cntImg.RowVersion;

            WSModifiedContactImageInfo cntImgInfo = new WSModifiedContactImageInfo();
            cntImgInfo.ContactGuid = new WSGuid(cntImg.ContactGuid);
            cntImgInfo.IsDeleted = cntImg.IsDelete;
            cntImgInfo.SHA1 = cntImg.SHA1;
            cntImgInfo.ImageType = cntImg.ImageType.ToWSImageType();

            cntImgResult.ContactImageInfo = cntImgInfo;
        }

        /// <summary>
        /// Builds a CONTACT entry and returns its contact info separately, so that each caller can
        /// set Status to DELETED, MODIFIED or JUSTMOVED; this method leaves Status unset.
        /// </summary>
        private static void ToModifiedInfo_Contact(WCDatabase.Models.Contact cnt, out WSModifiedInfo cntResult, out WSModifiedContactInfo cntInfo)
        {
            cntResult = new WSModifiedInfo();
            cntResult.Guid = new WSGuid(cnt.Guid);
            cntResult.Type = WSModifiedType.CONTACT;
            cntResult.CreatedTimeUTC = new WSDateTime(cnt.CreatedTimeUTC);
            cntResult.UploadTimeUTC = new WSDateTime(cnt.UploadTimeUTC);
            cntResult.ModifiedTimeUTC = new WSDateTime(cnt.ModifiedTimeUTC);
            cntResult.RowVersion = cnt.RowVersion;

            // ContactInfo secondly.
            cntInfo = new WSModifiedContactInfo();
            cntInfo.CategoryGuid = _GetContactCategoryGuid(cnt);
            cntInfo.SHA1 = cnt.GetSHA1();

            cntResult.ContactInfo = cntInfo;
        }

        /// <summary>
        /// Starts a token-based paged query. It creates a token, fixes the window's end at the
        /// current UTC time and stores the request in PageModifiedListSession under that token.
        /// Later FillPageModifiedList calls reuse that end time, so every page covers the same
        /// window.
        /// </summary>
        public void CachePageModifiedRequest(WSPageModifiedDataRequest request, WSPageTokenResult result)
        {
            Guid categoryGuid;
            if (request.Guid.VerifyGuid(result, out categoryGuid) == false)
            {
                return;
            }

            // Guid.NewGuid in "N" format gives 32 hex digits with no hyphens, used both as the
            // client token and as the session key.
            string token = Guid.NewGuid().ToString("N");
            DateTime createTime = DateTime.UtcNow;

            result.Token = new WSPageToken(token);
            result.FromDateTimeUTC = request.DateRange.FromModifiedTimeUTC;
            result.ToDateTimeUTC = new WSDateTime(createTime);

            // cached it.
            var session = new PageModifiedListSession();
            // The stored createTime becomes the To bound for every page requested with this token.
            session.SetPageRequest(token, request, createTime);

            result.Done();
        }

        /// <summary>
        /// Removes the token from the session cache and reports done without checking whether the
        /// token was cached.
        /// </summary>
        public void CleanCachedPageModifiedListInfo(WSPageToken token, WSResult result)
        {
            var session = new PageModifiedListSession();
            session.RemovePageToken(token.Token);

            result.Done();
        }

        #region PageContacts
        /// <summary>
        /// Shared pattern of the paged helpers: ask the repository for one page of items in the
        /// From..To window plus the overall count, treat a null list as empty, set TotalCount to
        /// the count across all pages, and add one uniform WSModifiedInfo per item.
        /// </summary>
        private void _GetPagedContactList(WCCDbContext db, _PageInfo page, WSPageModifiedResult result)
        {
            var repo = new ContactListRepository(db);
            int allCount;

            List<WCDatabase.Models.Contact> dbResult = repo.GetModifiedContactsByCategoryGuid(page.AccountGuid, page.CategoryGuid, page.From, page.To, page.Page, page.NumInPage, out allCount);

            if (dbResult == null)
            {
                dbResult = new List<WCDatabase.Models.Contact>();
            }

            // TotalCount is the repository's out count across all pages, not the size of the page
            // returned.
            result.TotalCount = allCount;

            // fill result into a uniform WSModifiedResult
            foreach (var single in dbResult)
            {
                WSModifiedInfo ret;
                WSModifiedContactInfo cntInfo;
                ToModifiedInfo_Contact(single, out ret, out cntInfo);
                cntInfo.Status = single.IsDelete == true ? WSModifiedContactStatus.DELETED : WSModifiedContactStatus.MODIFIED;

                result.ResultSet.Add(ret);
            }
        }

        /// <summary>
        /// Same pattern for contact images; entries carry no Status because images use
        /// ContactImageInfo.
        /// </summary>
        private void _GetPagedContactImageList(WCCDbContext db, _PageInfo page, WSPageModifiedResult result)
        {
            var repo = new ContactListRepository(db);
            int allCount;

            List<ContactImage> dbResult = repo.GetModifiedContactImageByCategoryGuid(page.AccountGuid, page.CategoryGuid, page.From, page.To, page.Page, page.NumInPage, out allCount);

            if (dbResult == null)
            {
                dbResult = new List<ContactImage>();
            }

            result.TotalCount = allCount;

            // fill result into a uniform WSModifiedResult
            foreach (var single in dbResult)
            {
                WSModifiedInfo ret;
                ToModifiedInfo_ContactImage(single, out ret);

                result.ResultSet.Add(ret);
            }
        }

        /// <summary>
        /// Same pattern for contact events; only FillPageModifiedList_V2 reaches this and the two
        /// event-part helpers below.
        /// </summary>
        private void _GetPagedContactEventList(WCCDbContext db, _PageInfo page, WSPageModifiedResult result)
        {
            var repo = new ContactListRepository(db);
            int allCount;

            List<ContactEvent> dbResult = repo.GetModifiedContactEventByCategoryGuid(page.AccountGuid, page.CategoryGuid, page.From, page.To, page.Page, page.NumInPage, out allCount);

            if (dbResult == null)
            {
                dbResult = new List<ContactEvent>();
            }

            result.TotalCount = allCount;

            // fill result into a uniform WSModifiedResult
            foreach (var single in dbResult)
            {
                WSModifiedInfo ret;
                ToModifiedInfo_ContactEvent(single, out ret);

                result.ResultSet.Add(ret);
            }
        }

        private void _GetPagedContactEventImageList(WCCDbContext db, _PageInfo page, WSPageModifiedResult result)
        {
            var repo = new ContactListRepository(db);
            int allCount;

            List<ContactEventImage> dbResult = repo.GetModifiedContactEventImageByCategoryGuid(page.AccountGuid, page.CategoryGuid, page.From, page.To, page.Page, page.NumInPage, out allCount);

            if (dbResult == null)
            {
                dbResult = new List<ContactEventImage>();
            }

            result.TotalCount = allCount;

            // fill result into a uniform WSModifiedResult
            foreach (var single in dbResult)
            {
                WSModifiedInfo ret;
                ToModifiedInfo_ContactEventImage(single, out ret);

                result.ResultSet.Add(ret);
            }
        }

        private void _GetPagedContactEventAttachmentList(WCCDbContext db, _PageInfo page, WSPageModifiedResult result)
        {
            var repo = new ContactListRepository(db);
            int allCount;

            List<ContactEventAttachment> dbResult = repo.GetModifiedContactEventAttachmentByCategoryGuid(page.AccountGuid, page.CategoryGuid, page.From, page.To, page.Page, page.NumInPage, out allCount);

            if (dbResult == null)
            {
                dbResult = new List<ContactEventAttachment>();
            }

            result.TotalCount = allCount;

            // fill result into a uniform WSModifiedResult
            foreach (var single in dbResult)
            {
                WSModifiedInfo ret;
                ToModifiedInfo_ContactEventAttachment(single, out ret);

                result.ResultSet.Add(ret);
            }
        }

        /// <summary>
        /// Pages contacts moved into the category within From..To, ordered by event time. Page is
        /// 1-based: Page 3 with NumInPage 20 skips 40 events and takes 20, and Page 0 or 1 both
        /// start at the first event.
        /// </summary>
        private void _GetPagedMoveContactList(WCCDbContext db, _PageInfo page, WSPageModifiedResult result)
        {
            var repo = new EventCategoryRepository(db);

            // Sorting before Skip/Take keeps page boundaries stable between calls over the same
            // window.
            var events = repo.GetEvents(page.CategoryGuid, page.From, page.To).OrderBy(obj => obj.EventTimeUTC);

            int allCount = events.Count();

            // With no events this returns before writing TotalCount, so TotalCount and ResultSet
            // stay as they were.
            if (allCount == 0)
            {
                return;
            }

            result.TotalCount = allCount;

            // Math.Max stops a Page of 0 or less from producing a negative skip.
            int pageNum = Math.Max(0, page.Page - 1);
            int skipNum = pageNum * page.NumInPage;


            // Each event's Contact is projected, so a contact moved in twice in the window appears
            // twice.
            List<WCDatabase.Models.Contact> cntSet = events.Select(obj => obj.Contact).Skip(skipNum).Take(page.NumInPage).ToList();


            // fill result into a uniform WSModifiedResult
            foreach (var single in cntSet)
            {
                WSModifiedInfo ret;
                WSModifiedContactInfo cntInfo;
                ToModifiedInfo_Contact(single, out ret, out cntInfo);
                cntInfo.Status = WSModifiedContactStatus.JUSTMOVED;

                result.ResultSet.Add(ret);
            }
            return;
        }

        /// <summary>
        /// Paged modified-data query without a token. The account comes from the current
        /// AccountSession, and the window ends at the client's To or, when it is absent, the
        /// current UTC time. Supports six query types, each handled by one paged helper.
        /// </summary>
        public void FillPageModifiedList_V2(WSPageModifiedDataRequest pageRequest, WSPageModifiedResult result)
        {
            // accountGuid
            var actSession = new AccountSession();
            // The account comes from the session, not from a parameter.
            Guid accountGuid = actSession.AccountGuid;

            Guid requestGuid;
            if (pageRequest.Guid.VerifyGuid(result, out requestGuid) == false)
            {
                return;
            }

            // to
            WSDateTime toObj = pageRequest.DateRange.ToModifiedTimeUTC;
            // A missing To becomes DateTime.UtcNow, so the window ends at request time and two
            // calls can see different data.
            DateTime to = (toObj != null) ? toObj.ToDateTime() : DateTime.UtcNow;

            using (var db = new WCCDbContext())
            {
                // accountGuid, requestGuid
                Guid curCateGuid;
                bool ret = this._CheckAndTurnToCategoryGuid(db, accountGuid, requestGuid, pageRequest.Type, result, out curCateGuid);
                if (ret == false)
                {
                    return;
                }

                DateTime from = pageRequest.DateRange.FromModifiedTimeUTC.ToDateTime();
                // _PageInfo is built before the permission check; a failed check returns before it
                // is used.
                _PageInfo pageInfo = new _PageInfo(accountGuid, curCateGuid, from, to, pageRequest.PageNum, pageRequest.NumPerPage);

                // check permission
                if (this.PreActionCheck_CategoryPermission(db, accountGuid, curCateGuid, WCCPermissionType.READ, result) == false)
                {
                    return;
                }
                

                this.FillPageInfoToResult(pageInfo, pageRequest, result);

                // Any other QueryType throws ArgumentOutOfRangeException after the page info was
                // written to the result.
                switch (pageRequest.QueryType)
                {
                    case WSPageModifiedDataType.CONTACT:
                        this._GetPagedContactList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.CONTACT_IMAGE:
                        this._GetPagedContactImageList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.CONTACT_EVENT:
                        this._GetPagedContactEventList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.CONTACT_EVENT_IMAGE:
                        this._GetPagedContactEventImageList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.CONTACT_EVENT_ATTACHMENT:
                        this._GetPagedContactEventAttachmentList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.MOVED_CONTACT:
                        this._GetPagedMoveContactList(db, pageInfo, result);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Not supported enum type.");
                }

                WSContactCore.FillCatetoryInfo(db, accountGuid, curCateGuid, result);
                result.Done();
            }

        }

        /// <summary>
        /// Serves one page of a query cached by CachePageModifiedRequest. The token must still be
        /// cached, the account comes from an AccountSession built from that session, and only the
        /// page number comes from the current request. The window's end is the cached creation
        /// time. This path supports contacts, contact images and moved contacts only.
        /// </summary>
        public void FillPageModifiedList(WSPageTokenRequest request, WSPageModifiedResult result)
        {
            string token = request.Token.Token;

            var session = new PageModifiedListSession();
            // An unknown or removed token fails with CLIENT_ERR_INVALID_TOKEN before any session
            // data is read.
            if (session.IsCachedToken(token) == false)
            {
                // if the session does not exist.
                result.Failed(WSRetCode.CLIENT_ERR_INVALID_TOKEN, "The token is invalid");
                return;
            }
            // accountGuid
            var actSession = new AccountSession(session);
            // The account comes from the session tied to the token rather than from a caller
            // argument.
            Guid accountGuid = actSession.AccountGuid;

            DateTime cachedTime;
            // Everything except the page number (guid, type, From, page size, query type) comes
            // from the cached request, so a client cannot change the query between pages.
            var pageRequest = session.GetPageRequest<WSPageModifiedDataRequest>(token, out cachedTime);

            Guid requestGuid;
            if (pageRequest.Guid.VerifyGuid(result, out requestGuid) == false)
            {
                return;
            }

            using (var db = new WCCDbContext())
            {
                // accountGuid, requestGuid
                Guid curCateGuid;
                bool ret = this._CheckAndTurnToCategoryGuid(db, accountGuid, requestGuid, pageRequest.Type, result, out curCateGuid);
                if (ret == false)
                {
                    return;
                }

                DateTime from = pageRequest.DateRange.FromModifiedTimeUTC.ToDateTime();
                // cachedTime is the To bound fixed when the token was made.
                _PageInfo pageInfo = new _PageInfo(accountGuid, curCateGuid, from, cachedTime, request.PageNum, pageRequest.NumPerPage);

                // check permission.
                if (this.PreActionCheck_CategoryPermission(db, accountGuid, curCateGuid, WCCPermissionType.READ, result) == false)
                {
                    return;
                }

                this.FillPageInfoToResult(pageInfo, pageRequest, result);

                // Contact event, event image and event attachment types throw here because this
                // switch handles only three query types.
                switch (pageRequest.QueryType)
                {
                    case WSPageModifiedDataType.CONTACT:
                        this._GetPagedContactList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.CONTACT_IMAGE:
                        this._GetPagedContactImageList(db, pageInfo, result);
                        break;
                    case WSPageModifiedDataType.MOVED_CONTACT:
                        this._GetPagedMoveContactList(db, pageInfo, result);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Not supported enum type.");
                }

                WSContactCore.FillCatetoryInfo(db, accountGuid, curCateGuid, result);
                result.Done();
            }

        }

        /// <summary>
        /// Carries one paged query's account, resolved category, time window, 1-based page number
        /// and page size to the paged helpers.
        /// </summary>
        public class _PageInfo
        {
            public Guid AccountGuid { set; get; }
            public Guid CategoryGuid { set; get; }
            public DateTime From { set; get; }
            public DateTime To { set; get; }
            public int Page { set; get; }
            public int NumInPage { set; get; }

            public _PageInfo(Guid actGuid, Guid cateGuid, DateTime from, DateTime to, int page, int numInPage)
            {
                this.AccountGuid = actGuid;
                this.CategoryGuid = cateGuid;
                this.From = from;
                this.To = to;
                this.Page = page;
                this.NumInPage = numInPage;
            }
        }

        #endregion  // PageContacts

        /// <summary>
        /// Searches contacts across a set of categories chosen by the request scope, limited to
        /// categories the account can read. It applies the request's condition, date range, order,
        /// paging and optional index, then builds one result per matching contact guid. A malformed
        /// scope guid throws from _GetAllCategoryGuids out of this method.
        /// </summary>
        public void DoSearchContact(Guid accountGuid, WSContactSearchRequest request, WSContactSearchResult result)
        {
            using (var db = new WCCDbContext())
            {
                // the to contact search
                List<Guid> cateGuids;
                // The bool returned by _GetAllCategoryGuids is not checked; the category list it
                // produces may be empty.
                _GetAllCategoryGuids(db, accountGuid, request, result, out cateGuids);

                WCContactSummaryDateRange dateRange = null;
                WCContactQueryCondition condition = null;
                WCContactSummaryOrder order = null;
                WCContactSummaryPageInfo pageInfo = null;

                // FillQueryCondition supplies both the condition and the date range; FillPageInfo
                // supplies order and page objects, and pageInfo later gives the total.
                request.Condition.FillQueryCondition(out condition, out dateRange);
                request.PageInfo.FillPageInfo(out order, out pageInfo);

                WCContactIndexInfo indexInfo = null;
                if (request.IndexInfo != null)
                {
                    request.IndexInfo.FillIndexInfo(out indexInfo);
                }

                var repo = new ContactListRepository(db);

                // A null answer from the repository is replaced by an empty list below, so the
                // result then has no entries.
                var cntGuids = repo.GetGuidByCategoryGuids(accountGuid, cateGuids, dateRange, condition, order, pageInfo, indexInfo);

                if (cntGuids == null)
                {
                    cntGuids = new List<Guid>();
                }

                foreach (var guid in cntGuids)
                {
                    var singleResult = new WSContactResult();
                    _FillWSContactResult(request.ContactType, guid, singleResult, db);

                    result.ResultSet.Add(singleResult);
                }

                // As in GetContactList, Total is read from the pageInfo object the repository
                // received.
                result.Total = pageInfo.Total;
                result.PageInfo = request.PageInfo;
                result.ContactType = request.ContactType;

                result.Done();
            }
        }

        #region ContactSearchBySummary
        /// <summary>
        /// Builds the category list for a search from the scope type. ALL takes every readable,
        /// non-deleted category. ANYTYPE takes the listed category guids that are readable.
        /// FAVORITE and USUAL take all of the account's favorite or usual entries whose category is
        /// non-deleted and readable, and the _BY_ANYTYPE forms take only the listed entry guids.
        /// Any other scope type leaves the list empty.
        /// </summary>
        private bool _GetAllCategoryGuids(WCCDbContext db, Guid accountGuid, WSContactSearchRequest request, WSContactSearchResult result, out List<Guid> cateGuids)
        {
            cateGuids = new List<Guid>();

            var cateRepo = new CategoryRepository(db);
            var permissionRepo = new PermissionRepository(db);

            // READ categories of the account, minus those marked deleted, are the upper bound of
            // every scope.
            var allReadable = permissionRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.READ).Where(obj => obj.IsDeleted == false).Select(obj => obj.Guid).ToList();

            // The hash set gives constant-time membership tests when filtering requested or
            // favorite/usual guids.
            var readableSet = new HashSet<Guid>(allReadable);

            var scope = request.Scope;

            // by anytype
            if (scope.ScopeType == WSSearchScopeType.ALL || scope.ScopeType == WSSearchScopeType.ANYTYPE)
            {
                // Example: readable categories {A, B} and ANYTYPE with InGuids [A, C] give [A]; C
                // is dropped without error because it is not readable.
                if (scope.ScopeType == WSSearchScopeType.ALL)
                {
                    cateGuids = allReadable;
                }
                else
                {
                    // A guid listed twice is added twice, since nothing here removes duplicates.
                    foreach (var guidObj in scope.InGuids)
                    {
                        Guid guid;
                        if (guidObj.VerifyGuid(result, out guid) == false)
                        {
                            throw kScopeInGuidFormatException;
                        }

                        if (readableSet.Contains(guid))
                        {
                            cateGuids.Add(guid);
                        }
                    }
                }
            }
            else if (scope.ScopeType == WSSearchScopeType.FAVORITE || scope.ScopeType == WSSearchScopeType.FAVORITE_BY_ANYTYPE)
            {
                var repo = new FavoriteCategoryV11Repository(db);
                // This query stays deferred until used below, and only favorites whose category is
                // readable and not deleted pass the filter.
                var allFavsWithGuids = repo.GetAll(accountGuid).Where(fav => fav.Category.IsDeleted == false && readableSet.Contains(fav.CategoryGuid)).Select(fav => new { FavoriteGuid = fav.Guid, CategoryGuid = fav.CategoryGuid });

                if (scope.ScopeType == WSSearchScopeType.FAVORITE)
                {
                    cateGuids = allFavsWithGuids.Select(obj => obj.CategoryGuid).ToList();
                }
                else
                {
                    // ToDictionary throws ArgumentException if two entries share a favorite guid;
                    // listed guids not in the dictionary are skipped.
                    var dictVal = allFavsWithGuids.ToDictionary(obj => obj.FavoriteGuid, obj => obj.CategoryGuid);
                    Guid favGuid;
                    foreach (var guidObj in scope.InGuids)
                    {
                        guidObj.VerifyGuid(result, out favGuid);

                        if (dictVal.ContainsKey(favGuid))
                        {
                            cateGuids.Add(dictVal[favGuid]);
                        }
                    }
                }
            }
            else if (scope.ScopeType == WSSearchScopeType.USUAL || scope.ScopeType == WSSearchScopeType.USUAL_BY_ANYTYPE)
            {
                var repo = new UsualCategoryRepository(db);
                // Same filtering as the favorite branch, applied to the account's usual
                // categories.
                var allUsualWithGuids = repo.GetAll(accountGuid).Where(usual => usual.Category.IsDeleted == false && readableSet.Contains(usual.CategoryGuid)).Select(usual => new { UsualCategoryGuid = usual.Guid, CategoryGuid = usual.CategoryGuid });

                if (scope.ScopeType == WSSearchScopeType.USUAL)
                {
                    cateGuids = allUsualWithGuids.Select(obj => obj.CategoryGuid).ToList();
                }
                else
                {
                    // Maps each usual entry's guid to its category, so a listed usual guid becomes
                    // the category guid used in the search.
                    var dictVal = allUsualWithGuids.ToDictionary(obj => obj.UsualCategoryGuid, obj => obj.CategoryGuid);
                    foreach (var guidObj in scope.InGuids)
                    {
                        Guid uGuid;
                        if (guidObj.VerifyGuid(result, out uGuid) == false)
                        {
                            throw kScopeInGuidFormatException;
                        }

                        if (dictVal.ContainsKey(uGuid))
                        {
                            cateGuids.Add(dictVal[uGuid]);
                        }
                    }
                }
            }

            // Always returns true; problems show up as an empty list or a thrown exception
            // instead.
            return true;
        }


        #endregion
    }
}
