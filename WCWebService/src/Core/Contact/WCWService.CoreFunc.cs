/*
 * Runs a three-step contact upload keyed by a server-issued token. DoBegin checks that the target
 * category exists, that the caller has Contact_create permission on it and that the client-chosen
 * contact guid is not yet in use, then stores both guids in ContactSession under a new token.
 * CacheUploadData then holds the contact record and its images in that session, after checking
 * that they carry the same guids. Commit re-checks the category and the permission, writes the
 * contact, its category link and any cached images to the database, and clears the token's session
 * data. The token returned by DoBegin must be passed to both later calls, and a photo is accepted
 * only after the contact record has been cached.
 */
using System;
using System.Web;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;
using WCWebService.Sessions;
using WCDatabase;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Repository;
using WCDatabase.Models;
using WCUtilSDK.Helpers;
using WCWebService.Core.File;
using WCWebService.Models.FileUpload;

namespace WCWebService.Core.Contact
{
    /// <summary>
    /// Holds no fields, so everything that links the three steps lives in ContactSession and a new
    /// instance can serve each request.
    /// </summary>
    internal class WSUploadCore
    {
        public void DoBegin(WSTokenRequest request, WSTokenResult result)
        {
            // Every failure is written into result and the method returns early, so callers read
            // the outcome from result rather than from a return value.
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(WSRetCode.InvalidInputParameter, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return;
            }

            Guid cntGuid;
            // VerifyGuid fills result with its own error when the value is not a guid, so no
            // further Failed call is made here.
            if (!request.ContactGuid.VerifyGuid(result, out cntGuid))
            {
                return;
            }

            Guid catGuid;
            if (!request.CategoryGuid.VerifyGuid(result, out catGuid))
            {
                return;
            }

            using (WCCDbContext ctx = new WCCDbContext())
            {
                //
                // Verify the category guid.
                //
                CategoryRepository catRepo = new CategoryRepository(ctx);
                bool bRet = catRepo.IsCategoryExist(catGuid);
                if (!bRet)
                {
                    result.Failed(WSRetCode.CategoryNotFoundByGuid, "Failed to find the category by guid.");
                    return;
                }

                // Check if account has permission
                PermissionRepository permRepo = new PermissionRepository(ctx);
                AccountSession acntSession = new AccountSession();
                Guid accountGuid = acntSession.AccountGuid;
                // Permission is checked for the account of the current AccountSession. Commit
                // repeats this check, so losing the permission between the two calls still blocks
                // the write.
                RetCode permRet = permRepo.CheckIfAccountHasPermission(accountGuid, catGuid, WCCPermissionType.Contact_create);
                if (permRet != RetCode.SUCCESS)
                {
                    result.Failed(WSRetCode.NoWritePermissionToCategory, "No WRITE permission to this category.");
                    return;
                }

                // Verify the contact guid.
                ContactRepository cntRepo = new ContactRepository(ctx);
                bRet = cntRepo.IsContactExistByGuid(cntGuid, true);
                // A guid that already exists is refused, so the client must generate a fresh
                // contact guid before calling again.
                if (bRet)
                {
                    result.Failed(WSRetCode.ContactGuidExisted, "The contact guid is existed. Please renew the contact guid.");
                    return;
                }

                // The token is the key for every later session lookup. The category and contact
                // guids stored under it are what CacheUploadData and Commit compare the uploaded
                // data against.
                Guid token = Guid.NewGuid();

                ContactSession cntSession = new ContactSession(acntSession);
                cntSession.AddToken(token);
                cntSession.SetCategoryGuid(token, catGuid);
                cntSession.SetContactGuid(token, cntGuid);

                result.RequestToken = new WSGuid(token);
                result.Done("Success");
            }
        }


        public void CacheUploadData(WSUploadRequest request, WSResult result)
        {
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(WSRetCode.InvalidInputParameter, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return;
            }


            ContactSession cntSS = new ContactSession();

            Guid token;
            // An unparseable token, or one that DoBegin never put into the session, ends the call
            // here.
            if (!VerifyToken(cntSS, request.RequestToken, result, out token))
            {
                return;
            }


            // Information carries the contact record, and Photo carries one image. Any other Type
            // value caches nothing but still reaches Done.
            if (request.Type == WSUploadType.Information)
            {
                Guid cntGuid; 
                bool bRet = VerifyUploadedContact(request, result, cntSS, token, out cntGuid);
                if (!bRet)
                {
                    return;
                }

                // Update Contact on session.
                cntSS.SetContactGuid(token, cntGuid); // Put contact guid into session
                // The cached contact is what Commit later converts and saves.
                cntSS.SetContact(token, request.Contact);
            }
            else if (request.Type == WSUploadType.Photo)
            {
                bool bRet = VerifyUploadedContactImage(request, result, cntSS, token);
                if (!bRet)
                { 
                    return; 
                }

                // Commit later reads cached images back by image type.
                cntSS.SetContactImage(token, request.ContactImage);
            }


            result.Done("Success");
        }

        /// <summary>
        /// Both guids inside the uploaded contact must parse and must equal the ones DoBegin stored
        /// for this token. For example, a contact whose CategoryGuid differs from the category
        /// given to DoBegin is rejected with InvalidInputParameter. This keeps the category whose
        /// permission was checked the same as the one the contact is filed under. On an early
        /// failure, cntGuid is left as Guid.Empty.
        /// </summary>
        private static bool VerifyUploadedContact<T>(WSUploadRequest request, T result, ContactSession cntSS, Guid token, out Guid cntGuid) where T : WSResult
        {
            cntGuid = Guid.Empty;
            Guid catGuidOnContact;
            if (!request.Contact.CategoryGuid.VerifyGuid(result, out catGuidOnContact))
            {
                result.Failed(WSRetCode.InvalidContactGuid, "The category guid format is invalid.");
                return false;
            }

            // Check if category guid is the same as the one for first request.
            Guid catGuidOnBegin = cntSS.GetCategoryGuid(token);
            if (!catGuidOnContact.Equals(catGuidOnBegin))
            {
                result.Failed(WSRetCode.InvalidInputParameter, "The categoryGuid of contact is not the same as that in the begin() request.");
                return false;
            }


            if (!request.Contact.Guid.VerifyGuid(result, out cntGuid))
            {
                result.Failed(WSRetCode.InvalidContactGuid, "The contact guid format is invalid.");
                return false;
            }

            // Check if contact guid is the same as the one for first request.
            Guid cntGuidOnBegin = cntSS.GetContactGuid(token);
            if (!cntGuid.Equals(cntGuidOnBegin))
            {
                result.Failed(WSRetCode.InvalidInputParameter, "The contactGuid of contact is not the same as that in the begin() request.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The cached-contact check runs first, so an image sent before any Information upload
        /// fails with ContactNotUploadedYet. The image's contact guid must equal the guid stored
        /// for the token. The image's own guid is checked only for format and is not compared with
        /// anything.
        /// </summary>
        private static bool VerifyUploadedContactImage<T>(WSUploadRequest request, T result, ContactSession cntSS, Guid token) where T : WSResult
        {
            bool bRet;

            bRet = cntSS.IsCachedContact(token);
            if (!bRet)
            {
                result.Failed(WSRetCode.ContactNotUploadedYet, "The contact is not uploaded yet. Please upload contact first.");
                return false;
            }

            Guid cntGuidOnImage;
            if (!request.ContactImage.ContactGuid.VerifyGuid(result, out cntGuidOnImage))
            {
                result.Failed(WSRetCode.InvalidContactGuid, "The contact guid format is invalid.");
                return false;
            }
            // Check if contact guid is the same. (between contact and photo)
            Guid cntGuid = cntSS.GetContactGuid(token);
            if (!cntGuid.Equals(cntGuidOnImage))
            {
                result.Failed(WSRetCode.InvalidInputParameter, "The contact guids are not the same between contact and contact image.");
                return false;
            }


            Guid cntImgGuid;
            if (!request.ContactImage.Guid.VerifyGuid(result, out cntImgGuid))
            {
                result.Failed(WSRetCode.InvalidContactGuid, "The contact image guid format is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used by CacheUploadData and Commit. The token must parse as a guid and be one that
        /// DoBegin added to the session. tokenGuid stays Guid.Empty when parsing fails.
        /// </summary>
        private bool VerifyToken<T>(ContactSession cntSS, WSGuid wsToken, T result, out Guid tokenGuid) where T : WSResult
        {
            tokenGuid = Guid.Empty;
            if (!wsToken.VerifyGuid(result, out tokenGuid))
            {
                return false;
            }

            bool bRet = cntSS.IsValidToken(tokenGuid);
            if (!bRet)
            {
                result.Failed(WSRetCode.InvalidRequestToken, "The request token is invalid.");
                return false;
            }

            return true;
        }

        public void Commit(WSGuid wsToken, WSUploadCommitResult result)
        {
            Guid token;
            ContactSession cntSS = new ContactSession();
            if (!VerifyToken(cntSS, wsToken, result, out token))
            {
                return;
            }

            Guid catGuid;
            // This is the category recorded at DoBegin, used to confirm that the cached contact
            // still targets it.
            catGuid = cntSS.GetCategoryGuid(token);


            WSContact wsCnt = cntSS.GetContact(token);
            // A commit with no Information upload is refused, so cached images alone cannot be
            // committed.
            if (wsCnt == null)
            {
                result.Failed(WSRetCode.ContactNotUploadedYet, "No contact is uploaded. Reject this commit request.");
                return;
            }

            WSGuid wsCatGuidOnCnt = wsCnt.CategoryGuid;
            Guid categoryGuid;
            // The null check comes before VerifyGuid, so a contact with no category guid fails
            // here with this message.
            if (wsCatGuidOnCnt == null || !wsCatGuidOnCnt.VerifyGuid(result, out categoryGuid))
            {
                result.Failed(WSRetCode.InvalidContactGuid, "The categoryGuid of contact is invalid format.");
                return;
            }

            if (!categoryGuid.Equals(catGuid))
            {
                result.Failed(WSRetCode.InvalidInputParameter, "The categoryGuid of contact is not the same as that on begin() request.");
                return;
            }


            // Insert a Contact into database
            using (WCCDbContext ctx = new WCCDbContext())
            {
                ContactRepository cntRepo = new ContactRepository(ctx);
                // System-log events raised by the repository are passed to
                // WSSystemLogCore.DoPostAction.
                cntRepo.EventAddSystemLog += WSSystemLogCore.DoPostAction;


                // Check if account has permission
                AccountSession acntSession = new AccountSession(cntSS);
                Guid accountGuid = acntSession.AccountGuid;

                PermissionRepository permRepo = new PermissionRepository(ctx);
                // The permission is checked again at commit time, against the account tied to the
                // contact session.
                RetCode permRet = permRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.Contact_create);
                if (permRet != RetCode.SUCCESS)
                {
                    result.Failed(WSRetCode.NoWritePermissionToCategory, "No WRITE permission to create contact in this category.");
                    return;
                }


                WCContact cnt = wsCnt.ToWCContact();

                Guid cntGuid = cnt.Guid;
                cntRepo.AddOrUpdate(cnt, accountGuid);

                // Update Category
                CategoryRepository catRepo = new CategoryRepository(ctx);
                catRepo.EventAddSystemLog += WSSystemLogCore.DoPostAction;

                catRepo.AddContact(categoryGuid, cntGuid);
                // Both repositories share ctx, so this one call persists their pending changes
                // before any image is created.
                ctx.SaveChanges();


                // The stored row is read back so that the result reports the contact as it was
                // saved, with its SHA1 computed from that row.
                WCDatabase.Models.Contact dbCnt = cntRepo.GetByGuidForContact(cntGuid);
                WSEntryInfo wsDbCont = dbCnt.ToWSBaseEntry<WSEntryInfo>();
                wsDbCont.SHA1 = dbCnt.GetSHA1();
                result.Contact = wsDbCont;  // output db version of contact data. 


                //
                // Save into database portion of code.
                // 1. IDPhoto
                // 2. FrontCard
                // 3. RearCard
                //
                WSImageType[] imgTypes = new WSImageType[] { WSImageType.IDPhoto, WSImageType.FrontCard, WSImageType.RearCard };
                // Each image type is optional. A type with no cached image is skipped, and its
                // result field stays unset.
                foreach (var imgType in imgTypes)
                {
                    bool bRet = cntSS.IsCachedContactImage(token, imgType);
                    if (!bRet)
                        continue;

                    WSContactImage wsImg = cntSS.GetContactImage(token, imgType);
                    WCCContactImageType wcType = imgType.ToWCCContactImageType();

                    ContactImage img = cntRepo.CreateImage(cntGuid, wcType, wsImg.RecognizeLanguage, wsImg.RawData);
                    // A null image from CreateImage is skipped with no result entry.
                    if(img != null)
                    {
                        // This is thrown after the contact has already been saved. The exception
                        // leaves the contact in the database and skips ClearTokenObjects at the
                        // end.
                        if (wsImg.CreatedTimeUTC == null)
                            throw new ArgumentNullException("The CreatedTimeUTC of WSContactImage MUST NOT be null.");

                        img.CreatedTimeUTC = wsImg.CreatedTimeUTC.ToDateTime();

                        // Each image is saved on its own, so an exception on a later type keeps
                        // the images already saved.
                        ctx.SaveChanges();

                        switch (imgType)
                        {
                            case WSImageType.IDPhoto:
                                result.IDPhoto = img.ToWSEntryInfo();
                                break;

                            case WSImageType.FrontCard:
                                result.FrontCard = img.ToWSEntryInfo();
                                break;

                            case WSImageType.RearCard:
                                result.RearCard = img.ToWSEntryInfo();
                                break;

                            // This case is reached only if a value is added to imgTypes without a
                            // matching case.
                            default:
                                throw new ArgumentOutOfRangeException("not supported image type.");
                        } // end switch case
                    } // end if
                } // end foreach 
            } // end using


            // This runs only when every step above succeeded. Each early return leaves the token
            // and its cached data in the session.
            cntSS.ClearTokenObjects(token);

            result.Done("Success");
        }
    }
}
