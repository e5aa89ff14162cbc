/*
 * Serves reads and writes of contact images through ContactRepository. Each single-item method
 * parses its Guid and opens its own WCCDbContext. It then looks up the image or contact, and for
 * writes it checks that the account holds ContactAll permission on the owning contact before
 * calling the repository and SaveChanges. The Multi methods loop over a request set, call the
 * single-item method with a fresh result per entry and collect those results. A failure written
 * into one entry's result therefore does not stop the others, and each entry is saved in its own
 * context. Write paths subscribe WSSystemLogCore.DoPostAction to the repository's
 * EventAddSystemLog event.
 */
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;
using WCWebService.Models.ContactImage;
using System;
using System.Web;

namespace WCWebService.Core.Contact {
    internal class WSImageCore {

        /// <summary>
        /// A null or invalid batch is rejected as a whole with INVALID_REQUEST_PARAM. Otherwise the
        /// batch result is Done even when single entries failed, so callers must read each entry's
        /// own code.
        /// </summary>
        public void FillMultiImageResult(
            WSMultiGetImageRequest request, 
            WSMultiImageResult result) {

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.INVALID_REQUEST_PARAM, "Invalid request parameters.");
                return;
            }

            foreach (var imageRequest in request.RequestSet) {
                var imageResult = new WSContactImageResult();
                FillSingleImageResult(imageRequest, imageResult);
                result.ResultSet.Add(imageResult);
            }
            result.Done();
        }

        public void FillSingleImageResult(WSGetImageRequest request, WSContactImageResult result) {

            Guid guid;
            // A malformed Guid is marked INVALID_IMAGE_GUID with a message of its own before any
            // database work.
            if (!request.Guid.VerifyGuid(result, out guid)) {
                result.Failed(WSRetCode.INVALID_IMAGE_GUID, "Invalid contact image guid format.");
                return;
            }

            using (var DB = new WCCDbContext()) {
                var repo = new ContactRepository(DB);
                var contactImage = repo.GetContactImageByGuid(guid);
                if (contactImage == null) {
                    result.Failed(WSRetCode.NO_OBJECT, "The contact image is not exist.");
                    return;
                }

                // An image that is found but flagged IsDelete is reported as OBJECT_IS_DELETED,
                // kept apart from NO_OBJECT for a missing row.
                if (contactImage.IsDelete) {
                    result.Failed(WSRetCode.OBJECT_IS_DELETED, "The contact image has been deleted.");
                    return;
                }

                // Convert upon request.
                var mContactImage = new WSContactImage();
                // FillWith copies the entity using the ImageSubType the caller asked for.
                mContactImage.FillWith(contactImage, request.ImageSubType);
                result.Image = mContactImage;
                result.Done();
            }
        }

        /// <summary>
        /// Each image goes through AddImage with its own context and SaveChanges, so images added
        /// before a failing one stay saved.
        /// </summary>
        public void MultiAddImages(Guid accountGuid, WSMultiAddImageRequest request, WSMultiEntryInfoResult result) {
            WSEntryInfoResult entryResult = null;
            foreach (var imgRequest in request.Images) {
                entryResult = null;
                this.AddImage(accountGuid, imgRequest, out entryResult);
                result.ResultSet.Add(entryResult);
            }
            result.Done();
        }

        /// <summary>
        /// The out result is created first so every early return still hands back a result object.
        /// On success that object is replaced by one built from the saved entity.
        /// </summary>
        public void AddImage(Guid accountGuid, WSContactImage image, out WSEntryInfoResult result) {

            result = new WSEntryInfoResult();

            Guid contactGuid;
            if (!image.ContactGuid.VerifyGuid(result, out contactGuid)) {
                return;
            }
            var wccImageType = image.ImageType.ToWCCContactImageType();


            using (var DB = new WCCDbContext()) {

                var repo = new ContactRepository(DB);
                // The handler is attached before the repository calls below, so any system-log
                // event they raise reaches WSSystemLogCore.DoPostAction. The subscription belongs
                // only to this per-call repository.
                repo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

                // Check if contact exist.
                var isContactExist = repo.IsContactExistByGuid(contactGuid);
                if (!isContactExist) {
                    result.Failed(WSRetCode.INVALID_CONTACT_GUID, "Failed to get the contact by guid.");
                    return;
                }

                // Check if permission allows.
                var permRepo = new PermissionRepository(DB);
                // Writing an image needs ContactAll permission for the account on the target
                // contact. Existence is checked first, so a wrong Guid gets INVALID_CONTACT_GUID
                // rather than NO_WRITE_PERMISSION.
                var isPermissionAllowed = permRepo.CheckIfAccountHasPermissionByContact(accountGuid, contactGuid, WCCPermissionType.ContactAll);
                if (!isPermissionAllowed) {
                    result.Failed(WSRetCode.NO_WRITE_PERMISSION, "No WRITE permission to the contact.");
                    return;
                }

                // Save.
                var contactImage = repo.CreateImage(contactGuid, wccImageType, image.RecognizeLanguage, image.RawData);
                // The entity is saved before ToWSEntryInfoResult builds the reply from it.
                DB.SaveChanges();

                // Convert, and we're done!
                result = contactImage.ToWSEntryInfoResult();
                result.Done();
            }
        }

        /// <summary>
        /// The image is loaded first because permission is checked against its parent ContactGuid,
        /// not against anything in the request.
        /// </summary>
        public void UpdateImage(Guid accountGuid, WSUpdateImageRequest request, out WSEntryInfoResult result) {
            
            result = new WSEntryInfoResult();

            Guid imageGuid;
            if (!request.Guid.VerifyGuid(result, out imageGuid)) {
                return;
            }

            using (var DB = new WCCDbContext()) {

                var repo = new ContactRepository(DB);
                repo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

                // Get Contact Image.
                var contactImage = repo.GetContactImageByGuid(imageGuid);
                if (contactImage == null) {
                    result.Failed(WSRetCode.NO_OBJECT, "Failed to find the contact image.");
                    return;
                }
                
                // Check parent contact permission.
                var permRepo = new PermissionRepository(DB);
                var isPermissionAllowed = permRepo.CheckIfAccountHasPermissionByContact(accountGuid, contactImage.ContactGuid, WCCPermissionType.ContactAll);
                if (!isPermissionAllowed) {
                    result.Failed(WSRetCode.NO_WRITE_PERMISSION, "No WRITE permission to this contact.");
                    return;
                }
                
                // Update.
                string rowVersion = null;
                // With IgnoreRowVersion set, null is passed as the row version. Otherwise the
                // client's RowVersion goes to the repository, whose ROW_VER code is reported as
                // INVALID_ROW_VERSION.
                if (!request.IgnoreRowVersion) {
                    rowVersion = request.RowVersion;
                }

                // And then here we're. Finally.
                ContactImage newContactImage;
                var retCode = repo.UpdateImage(imageGuid, request.Image.RecognizeLanguage, request.Image.RawData, out newContactImage, rowVersion);
                // SaveChanges runs only on OK, so the failure codes leave nothing written by this
                // context. Any code other than the four listed throws NotSupportedException out of
                // the using block, which disposes the context unsaved and, inside
                // MultiUpdateImage, ends the loop.
                switch (retCode) {
                    case RetCode.OK:
                        DB.SaveChanges();
                        result = newContactImage.ToWSEntryInfoResult();
                        result.Done();
                        break;
                    case RetCode.ROW_VER:
                        result.Failed(WSRetCode.INVALID_ROW_VERSION, "Invalid row version. The data is updated by someone else.");
                        break;
                    case RetCode.RAW_DATA_NULL:
                        result.Failed(WSRetCode.INVALID_REQUEST_PARAM, "The RawData is null or empty.");
                        break;
                    case RetCode.ITEM_NOT_EXIST:
                        result.Failed(WSRetCode.NO_OBJECT, "Failed to find the contact image.");
                        break;
                    default:
                        throw new NotSupportedException("Unhandled RetCode.");
                }
            }            
        }

        public void MultiUpdateImage(Guid accountGuid, WSMultiUpdateImageRequest request, WSMultiEntryInfoResult result) {
            WSEntryInfoResult entryResult = null;
            // One result is added per request entry, in request order.
            foreach (var req in request.RequestSet) {
                entryResult = null;
                this.UpdateImage(accountGuid, req, out entryResult);
                result.ResultSet.Add(entryResult);
            }
            result.Done();
        }

        /// <summary>
        /// Follows the same lookup, permission and row-version steps as UpdateImage. On success the
        /// reply echoes the request's own Guid string.
        /// </summary>
        public void DeleteImage(Guid accountGuid, WSDelImageRequest request, WSGuidResult result) {
            
            // Get guid.
            Guid imageGuid;
            if (!request.Guid.VerifyGuid(result, out imageGuid)) {
                return;
            }

            using (var DB = new WCCDbContext()) {

                var repo = new ContactRepository(DB);
                repo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

                // Get contact image.
                var contactImage = repo.GetContactImageByGuid(imageGuid);
                if (contactImage == null) {
                    result.Failed(WSRetCode.NO_OBJECT, "Failed to find the contact image.");
                    return;
                }

                // Check if has permission to do this action.
                var permRepo = new PermissionRepository(DB);
                var isPermissionAllowed = permRepo.CheckIfAccountHasPermissionByContact(accountGuid, contactImage.ContactGuid, WCCPermissionType.ContactAll);
                if (!isPermissionAllowed) {
                    result.Failed(WSRetCode.NO_WRITE_PERMISSION, "No WRITE permission to this contact.");
                    return;
                }

                // Delete
                string rowVersion = null;
                if (!request.IgnoreRowVersion) {
                    rowVersion = request.RowVersion;
                }
                var retCode = repo.DeleteImage(imageGuid, rowVersion);
                // Case order does not affect matching, so OK is still reached even though it is
                // placed after default. ITEM_DELETED leaves result with neither Done nor Failed
                // and saves nothing. KEY_NOT_EXIST and any unlisted code throw
                // NotImplementedException.
                switch (retCode) {
                    case RetCode.ROW_VER:
                        result.Failed(WSRetCode.INVALID_ROW_VERSION, "Invalid row version. The data is updated by someone else.");
                        break;
                    case RetCode.ITEM_NOT_EXIST:
                        result.Failed(WSRetCode.NO_OBJECT, "Failed to find the contact image.");
                        break;
                    case RetCode.ITEM_DELETED:
                        break;
                    case RetCode.KEY_NOT_EXIST:
                    default:
                        throw new NotImplementedException("Un-handled error code for DeleteImage().");

                    case RetCode.OK:
                        DB.SaveChanges();
                        result.Guid = request.Guid;
                        result.Done();
                        break;
                }
            }
        }

        public void MultiDeleteImage(Guid accountGuid, WSMultiDeleteImageRequest request, WSMultiGuidResult result) {
            WSGuidResult guidResult;
            foreach (var req in request.RequestSet) {
                // DeleteImage takes its result as a parameter instead of an out value, so a new
                // WSGuidResult is created for each entry before the call.
                guidResult = new WSGuidResult();
                this.DeleteImage(accountGuid, req, guidResult);
                result.ResultSet.Add(guidResult);
            }
            result.Done();
        }
    }
}
