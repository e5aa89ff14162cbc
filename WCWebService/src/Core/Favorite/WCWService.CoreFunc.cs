/*
 * Adds favorite-category links for an account, handling one input category guid at a time and
 * reporting a separate result for each. For every guid that parses, CreateFavoriteLink opens its
 * own database context and checks that the category exists and that the account may read it. It
 * then asks the category repository for the category list for that account and category, and
 * creates a favorite entry for each returned category with a single SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCDatabase;
using WCDatabase.Repository;
using WCDatabase.Models;
using WCDatabase.DataModels;
using WCWebService.Models;
using WCWebService.Models.Contact;
using WCWebService.Models.Base;
using WCWebService.Sessions;
using WCUtilSDK.Helpers;


namespace WCWebService.Core.Favorite
{
    class WSFavoriteCore
    {
        /**
         * Important note: the multi-result must be initiated when calling this function.
         */
        public void CreateFavoriteLinks(Guid accountGuid, 
                                        WSMultiGuidRequest request, 
                                        WSMultiResult result)
        {
            foreach (WSGuid wsGuid in request.GuidList)
            {
                // Initiate single result.
                WSResult singleResult = new WSResult();
                // Each single result is added before its guid is checked, so ResultSet keeps the
                // same order and count as GuidList. An unparseable guid leaves the error set by
                // VerifyGuid in its slot.
                result.ResultSet.Add(singleResult);

                Guid catGuid;
                if(wsGuid.VerifyGuid(singleResult, out catGuid))
                {
                    CreateFavoriteLink(accountGuid, catGuid, singleResult);
                }
            }

            // The overall result is Done even when some or all single results failed, so callers
            // must inspect ResultSet.
            result.Done("Success");
        }

        private void CreateFavoriteLink(Guid accountGuid, Guid categoryGuid, WSResult result)
        {
            // Each guid gets its own context, so a failure for one category does not undo links
            // already saved for earlier guids.
            using (WCCDbContext ctx = new WCCDbContext())
            {
                CategoryRepository catRepo = new CategoryRepository(ctx);

                // Step 1: Check if category existed
                bool bRet = catRepo.IsCategoryExist(categoryGuid);
                if (!bRet)
                {
                    result.Failed(WSRetCode.CategoryNotFoundByGuid, "Failed to get the category by guid.");
                    return;
                }

                // Step 2: Check if account has READ access to category
                PermissionRepository permRepo = new PermissionRepository(ctx);
                RetCode permRet = permRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.Category_read);
                if (permRet != RetCode.SUCCESS)
                {
                    result.Failed(WSRetCode.NoWritePermissionToCategory, "No READ permission to category.");
                    return;
                }


                // Step 3: Check if there is any category under this category
                List<WCContactCategory> catList = null;
                permRet = catRepo.GetCategoryListByAccountAndCategory(accountGuid, categoryGuid, out catList);
                if(permRet != RetCode.SUCCESS)
                {
                    result.Failed(WSRetCode.FailedToCallFunction, "Failed to call GetCategoryListByAccountAndCategory().");
                    return;
                }

                // A null or empty list counts as success, with no link created.
                if(catList == null || !catList.Any())
                {
                    // Nothing under this category. Return success already.
                    result.Done("Success");
                    return;
                }


                // Step 4: Create FavoriteCategory link
                FavoriteCategoryV11Repository favCatRepo = new FavoriteCategoryV11Repository(ctx);
                Guid token = Guid.Empty; // Ignored
                foreach (WCContactCategory cat in catList)
                {
                    // The last argument is passed as false and the returned token is discarded.
                    // All links for this guid are saved together after the loop.
                    favCatRepo.Create(accountGuid, cat.Guid, out token, false);
                }

                ctx.SaveChanges();

                result.Done("Success");
            }
        }
    }
}
