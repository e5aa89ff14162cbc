/*
 * Serves the web-service side of contact categories: flat and tree listings, single and batched
 * create, update, delete and query operations, creation along a relative path, adding and removing
 * an account's favorite and usual links, and contact counts. Each public entry point opens its own
 * WCCDbContext and works through repository classes for lookups, permission checks and writes.
 * Most outcomes are reported by calling Done or Failed on a result object, while unexpected
 * repository codes throw. Batch methods run the single-item method once per request entry, so each
 * entry gets its own context and its own result. The single-item operations check their input
 * before opening a context, confirm existence and permission before any write, and end by reading
 * the category back into the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCWebService.Models;
using WCWebService.Models.Category;
using WCDatabase.Models;
using WCWebService.Models.Base;
using WCDatabase.Repository;
using WCDatabase.DataModels;
using System.Linq.Expressions;

namespace WCWebService.Core.Category {
    /// <summary>
    /// Operate category
    /// </summary>
    class WSCategoryCore {

        /// <summary>
        /// Fill category list to result object
        /// </summary>
        public bool FillCategoryList(Guid accountGuid, WSCategoryTypeEnum type, WSCategoryListResult result) {
            // This starts false and is set to true only at the end of the using block, so the
            // method either returns true or lets an exception escape; callers learn of failure
            // through exceptions or the result object, not through this value.
            bool isSuccess = false;

            // The context stays open for the whole method because the per-item callback built
            // below captures it, so items must be converted inside this block, before the context
            // is disposed.
            using (WCCDbContext db = new WCCDbContext()) {
                List<WCContactCategory> dataList = null;
                RetCode code = RetCode.NOP;
                var cateRepo = new CategoryRepository(db);

                // Each supported type maps to one repository query for the same account; any other
                // enum value throws before the database is read.
                switch (type) {
                    case WSCategoryTypeEnum.CATE_TYPE_PUBLIC:
                        code = cateRepo.GetCategoryListByAccount(accountGuid, out dataList);
                        break;

                    case WSCategoryTypeEnum.CATE_TYPE_FAVORITE:
                        code = cateRepo.GetCategoryListFavoriteByAccount(accountGuid, out dataList);
                        break;

                    case WSCategoryTypeEnum.CATE_TYPE_USUAL:
                        code = cateRepo.GetCategoryListUsualByAccount(accountGuid, out dataList);
                        break;

                    default:
                        throw new NotSupportedException("not supported category type.");
                }

                // Only the missing-account code is singled out here; for any other code execution
                // continues on to the returned list.
                if (RetCode.NOT_EXIST_ACCOUNT == code) {
                    throw new Exception("The login account is lost when executing.");
                }

                // A null list still counts as success, and Categories is left as the result object
                // already had it.
                if (null == dataList) {
                    result.Done("Success");
                }
                else {
                    // The callback binds the open context and the caller's account, so FillWith
                    // can have CalculateGuids fill the usual link, favorite link and contact flag
                    // for a category guid it passes in.
                    Action<Guid, WSCategory> calculatePropertiesByAccountGuidAndCategory = delegate(Guid guid, WSCategory dest) {
                        this.CalculateGuids<WSCategory>(db, accountGuid, guid, dest);
                    };

                    List<WSCategory> wsDataList = new List<WSCategory>();
                    // One WSCategory is built per entity, in the order the repository returned
                    // them.
                    foreach (WCContactCategory item in dataList) {
                        WSCategory wsItem = new WSCategory();
                        wsItem.FillWith(item, calculatePropertiesByAccountGuidAndCategory);
                        wsDataList.Add(wsItem);
                    }

                    result.Categories = wsDataList.ToArray();
                    result.Done("Success");
                }

                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// fill tree structure category list to result object
        /// </summary>
        /// <param name="accountGuid"></param>
        /// <param name="type"></param>
        /// <param name="result"></param>
        public bool FillCategoryTree(Guid accountGuid, WSCategoryTypeEnum type, WSCategoryTreeResult result) {
            // As in FillCategoryList, true is the only value ever returned; failures surface as
            // exceptions or through the result.
            bool isSuccess = false;

            using (WCCDbContext db = new WCCDbContext()) {
                List<WCContactCategory> dataList = null;
                RetCode code = RetCode.NOP;
                // Public trees come from CategoryRepository and favorite trees from
                // FavoriteCategoryV11Repository; any other type runs no query and leaves code at
                // its initial NOP.
                if (type == WSCategoryTypeEnum.CATE_TYPE_PUBLIC) {
                    var cateRepo = new CategoryRepository(db);
                    code = cateRepo.GetCategoryTreeByAccount(accountGuid, out dataList);
                }
                else if (type == WSCategoryTypeEnum.CATE_TYPE_FAVORITE) {
                    var favRepo = new FavoriteCategoryV11Repository(db);
                    code = favRepo.GetAccountFavoriteCategoryTree(accountGuid, out dataList);
                }

                // Unlike the flat list, any code other than SUCCESS throws here, and the
                // missing-account case gets its own message.
                if(code != RetCode.SUCCESS) {
                    if(code == RetCode.NOT_EXIST_ACCOUNT) {
                        throw new Exception("The account is lost when executing.");
                    }
                    throw new NotSupportedException("un-expected error. RetCode:" + code.ToString());
                }

                if (null == dataList) {
                    result.Done("Success");
                }
                else {
                    // This uses the same pattern as the flat list, typed for tree nodes;
                    // FilledWith receives the callback and can call it only while db is still open
                    // inside this block.
                    Action<Guid, WSCategoryTreeNode> calculateProperties = delegate(Guid guid, WSCategoryTreeNode dest) {
                        this.CalculateGuids<WSCategoryTreeNode>(db, accountGuid, guid, dest);
                    };

                    List<WSCategoryTreeNode> wsDataList = new List<WSCategoryTreeNode>();
                    foreach (WCContactCategory item in dataList) {
                        WSCategoryTreeNode wsItem = new WSCategoryTreeNode();
                        wsItem.FilledWith(item, calculateProperties);
                        wsDataList.Add(wsItem);
                    }

                    result.Categories = wsDataList.ToArray();
                    result.Done("Success");
                }

                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Calculate some properties (refer to:"destObj") according to existing of the sub-object (favorite/usual/contcat) in the scope of one account<br/>
        /// If the functions has the permission (read) of the category, then
        /// return:	guid of favoriteCategory (for favorite), guid of usualCategory (for usual) , IsContactExisted
        /// Otherwise ; then
        /// Return empty favoriteGuid, empty usualGuid, and false IsContactExisted.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="accountGuid"></param>
        /// <param name="categoryGuid"></param>
        /// <param name="destObj"></param>
        private void CalculateGuids<T>(WCCDbContext db, Guid accountGuid, Guid categoryGuid, T destObj) where T : WSCategory {
            // Without READ permission on the category the method returns before touching destObj,
            // so its link guids and contact flag keep whatever values they already had.
            var permiRepo = new PermissionRepository(db);
            var check = permiRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.READ);
            if (check != RetCode.SUCCESS) {
                // Has no right.
                return;
            }
 
            #region usual

            // search "usual" category
            var usualCategory = db.UsualCategorySet.SingleOrDefault(obj => obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid));
            // SingleOrDefault gives null when the account has no usual link for this category and
            // throws if more than one row matches, so at most one link per account and category is
            // expected.
            if(null != usualCategory) {
                destObj.UsualCategoryGuid = new WSGuid(usualCategory.Guid);
            }
            #endregion

            #region favorite

            // search "favorite" category
            var favoriteCategory = db.FavoriteCategoryV11Set.SingleOrDefault(obj => obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid));
            // The favorite lookup follows the same rule: a null match leaves FavoriteCategoryGuid
            // unset, and duplicate rows for one account and category would throw.
            if(null != favoriteCategory) {
                destObj.FavoriteCategoryGuid = new WSGuid(favoriteCategory.Guid);
            }
            #endregion

            #region contact count
            // Contact Count
            bool bExisted = db.ContactCategoryMapSet.Any(obj => obj.CategoryGuid.Equals(categoryGuid) && obj.Contact.IsDelete == false);
            // The flag is true when at least one mapping row ties this category to a contact whose
            // IsDelete is false, so mappings to deleted contacts are ignored; this query is not
            // limited to the account.
            destObj.IsContactExisted = bExisted;
            #endregion

        }

        /// <summary>
        /// Runs every request item through DoSingleCategoryOperation with the same opType and adds
        /// each item's result in request order. An item that fails through its result does not stop
        /// the others, but an exception from any item ends the loop, leaving the earlier results
        /// already added. Without an exception, the batch is marked Done whatever the item
        /// outcomes.
        /// </summary>
        public void DoMultiCategoryOperations(Guid accountGuid,  WSCategoryOperationType opType, WSMultiCategoryOpRequest request, WSMultiCategoryOpResult result) {

            foreach (var item in request.RequestSet) {
                WSCategoryOpResult itemResult = new WSCategoryOpResult();
                this.DoSingleCategoryOperation(accountGuid, opType, item, itemResult);
                result.ResultSet.Add(itemResult);
            }

            result.Done("Success");
        }

        /// <summary>
        /// Returns true when the name passes WSRegularChecker.IsValidCategoryName; otherwise it
        /// marks the result failed with CATEGORY_NAME_INVALID_FORMAT and returns false, so callers
        /// only need to return.
        /// </summary>
        private bool _CheckCategoryNameFormat<T>(string categoryName, T result) where T : WSResult {
            var check = true;
            if (!WCWebService.Helpers.WSRegularChecker.IsValidCategoryName(categoryName)) {
                result.Failed(WSRetCode.CATEGORY_NAME_INVALID_FORMAT, "Invalid format about categoryName. Please check the format on related documents.");
                check = false;
            }

            return check;
        }

        /// <summary>
        /// opType : "create" / "update" / "delete" / "create by relative path" / "query"
        /// </summary>
        public void DoSingleCategoryOperation(Guid accountGuid, 
            WSCategoryOperationType opType, 
            WSCategoryOpRequest request, WSCategoryOpResult result) {
            
            // Each branch reads its own part of the request (DoCreate, DoUpdate, DoDelete,
            // DoCreateByRelativePath or DoQuery); an unknown opType throws instead of filling the
            // result.
            switch (opType) {
                case WSCategoryOperationType.CREATE:
                    this.OpCategory_Create(accountGuid, request, result);
                    break;

                case WSCategoryOperationType.UPDATE:
                    this.OpCategory_Update(accountGuid, request, result);
                    break;

                case WSCategoryOperationType.DELETE:
                    this.OpCategory_Delete(accountGuid, request, result);
                    break;

                case WSCategoryOperationType.CREATE_BY_MULTI_RELATIVE:
                    this.OpCategory_CreateByRelativePath(accountGuid, request, result);
                    break;

                case WSCategoryOperationType.QUERY:
                    this.OpCategory_Query(accountGuid, request, result);
                    break;
                default:
                    throw new NotSupportedException("Invalid opType. It is not supported.");
            }
        }

        /// <summary>
        /// Adds the favorite link, the usual link, or both, as the option flags request, and saves
        /// them. Callers pass either a full create option or a single flag.
        /// </summary>
        private void PostAction_CreateCategory_HandleOptions(WCCDbContext db, Guid accountGuid, Guid categoryGuid, WSCreateCategoryOptionEnum option) {

            // NONE exits early, so no repository call or SaveChanges happens when no link is
            // requested.
            if (WSCreateCategoryOptionEnum.NONE == option) { return; }

            // The out guid of each new link is discarded; the response reads the links back later
            // through PostAction_FillResultInfos.
            Guid fakeGuid = default(Guid);
            // The option is a flag set, so CREATE_FAVORITE combined with CREATE_USUAL runs both
            // blocks before the single save below.
            if (option.HasFlag(WSCreateCategoryOptionEnum.CREATE_FAVORITE)) {
                var upRepo = new FavoriteCategoryV11Repository(db);
                upRepo.Create(accountGuid, categoryGuid, out fakeGuid, false);
            }

            if (option.HasFlag(WSCreateCategoryOptionEnum.CREATE_USUAL)) {
                var uuRepo = new UsualCategoryRepository(db);
                uuRepo.Add(accountGuid, categoryGuid, out fakeGuid, false);
            }

            // One SaveChanges after both repository calls writes whatever links they added to this
            // context.
            db.SaveChanges();
        }

        /// <summary>
        /// Always sets the operation type and guid; for a delete it stops there, so nothing is read
        /// back for a removed category.
        /// </summary>
        private void PostAction_FillResultInfos(WCCDbContext db, Guid accountGuid, WSCategoryOperationType opType, Guid categoryGuid, WSCategoryOpResult result) {
            result.OpType = opType;
            result.Guid = new WSGuid(categoryGuid);

            if (WSCategoryOperationType.DELETE != opType) {
                var cateRepo = new CategoryRepository(db);
                // Callers reach this only after confirming or creating the category, and the
                // fields below are read from the returned object without a null check.
                var cateObj = cateRepo.GetByGuid(categoryGuid);

                result.Name = cateObj.CategoryName;
                result.CategoryDescription = cateObj.Description;

                result.RowVersion = cateObj.RowVersion;
                result.CreateTimeUTC = new WSDateTime(cateObj.CreatedTimeUTC);
                result.ModifiedTimeUTC = new WSDateTime(cateObj.ModifiedTimeUTC);
                result.ContactModifiedTimeUTC = new WSDateTime(cateObj.ContactModifiedTimeUTC);
                result.MD5 = cateObj.MD5;

                var favRepo = new FavoriteCategoryV11Repository(db);
                var uuRepo = new UsualCategoryRepository(db);

                // tmpGuid is reused for both lookups; each link guid is copied into the result
                // only when its lookup reports a match, and otherwise that field is left
                // untouched.
                Guid tmpGuid = default(Guid);
                if (favRepo.IsExistByCategoryGuid(accountGuid, categoryGuid, out tmpGuid)) {
                    result.FavoriteGuid = new WSGuid(tmpGuid);
                }
                if (uuRepo.IsExistByCategoryGuid(accountGuid, categoryGuid, out tmpGuid)) {
                    result.UsualCategoryGuid = new WSGuid(tmpGuid);
                }

                // The account's stored permission on the category is converted to the web-service
                // permission type for the response.
                var permiRepo = new PermissionRepository(db);
                var permiType = permiRepo.GetAccountPermission(accountGuid, categoryGuid);
                result.Permission = WCWebService.Models.Base.WSPermissionExt.ToWSPermissionType(permiType);
            }
        }

        private void OpCategory_Create(Guid accountGuid, WSCategoryOpRequest request, WSCategoryOpResult result) {

            // Input is checked before any context opens: the parent guid must parse and the name
            // must pass the format rule, and either failure is written into the result.
            WSCreateCategoryInfo info = request.DoCreate;

            Guid parentGuid;
            if (!info.ParentGuid.VerifyGuid<WSCategoryOpResult>(result, out parentGuid)) {
                return;
            }

            if (!this._CheckCategoryNameFormat<WSCategoryOpResult>(info.Name, result)) {
                return;
            }

            using (WCCDbContext db = new WCCDbContext()) {
                var cateRepo = new CategoryRepository(db);
                // The system-log handler is attached before any repository write, so the insert
                // below can raise its logging event.
                cateRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(WSSystemLogCore.DoPostAction);

                // The parent must exist before permission on it is checked.
                if (cateRepo.IsCategoryExist(parentGuid) == false) {
                    result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_PARENT, "Failed to find the parent category.");
                    return;
                }

                var permiRepo = new PermissionRepository(db);
                // The permission mask combines CREATE_CHILD and READ_WRITE and is checked against
                // the parent, not the new category; any code but SUCCESS is reported as no right.
                var perRet = permiRepo.CheckIfAccountHasPermission(accountGuid, parentGuid, WCCPermissionType.CREATE_CHILD | WCCPermissionType.READ_WRITE);
                if (perRet != RetCode.SUCCESS) {
                    result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "The account has no right to create child for this parent category.");
                    return;
                }

                var parentCate = cateRepo.GetByGuid(parentGuid);

                // The new entity is built from the requested name and description and inserted
                // under the parent entity; InsertTo reports a duplicate name under the same parent
                // and depth overflow through its return code.
                WCDatabase.Models.ContactCategory cateObj = new WCDatabase.Models.ContactCategory(info.Name);
                cateObj.Description = info.CategoryDescription;
                perRet = cateRepo.InsertTo(parentCate, cateObj);

                // Done is set before the post actions, which then add the optional links and copy
                // the stored category fields into the same result.
                if (RetCode.SUCCESS == perRet) {
                    result.Done("Success");

                    this.PostAction_CreateCategory_HandleOptions(db, accountGuid, cateObj.Guid, info.Option);
                    this.PostAction_FillResultInfos(db, accountGuid, WSCategoryOperationType.CREATE, cateObj.Guid, result);
                }
                else if (RetCode.DUPLICATE_CATEGORY_UNDER_PARENT == perRet) {
                    result.Failed(WSRetCode.CATEGORY_DUPLICATE, "Failed to create. There is one duplicate category with the same name under the parent.");
                }
                else if (RetCode.DEPTH_LIMIT_EXCEED == perRet) {
                    result.Failed(WSRetCode.DEPTH_LIMIT_EXCEED, "Failed to create. Exceed the depth limit.");
                }
                else {
                    // Any other insert code is treated as unexpected and thrown instead of being
                    // reported in the result.
                    throw new InvalidOperationException("Failed to create category. " + perRet.ToString());
                }
            }
        }

        private void OpCategory_Update(Guid accountGuid, WSCategoryOpRequest request, WSCategoryOpResult result) {

            WSUpdateCategoryInfo info = request.DoUpdate;

            Guid curGuid;
            if (!info.Guid.VerifyGuid<WSCategoryOpResult>(result, out curGuid)) {
                return;
            }

            // A null name skips the format check and later keeps the stored name; a non-null name
            // must pass the format rule before the category is even loaded.
            if ( (null != info.Name) && !this._CheckCategoryNameFormat<WSCategoryOpResult>(info.Name, result)) {
                return;
            }

            using (WCCDbContext db = new WCCDbContext()) {
                var cateRepo = new CategoryRepository(db);
                cateRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(WSSystemLogCore.DoPostAction);

                // There are two distinct failures: a guid with no row gives
                // FAIL_GET_CATEGORY_BY_GUID, while a row flagged IsDeleted gives
                // CATEGORY_NOT_EXIST.
                var cateObj = cateRepo.GetByGuid(curGuid);
                if (null == cateObj) {
                    result.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "failed to find the category by guid.");
                    return;
                }
                if (cateObj.IsDeleted) {
                    result.Failed(WSRetCode.CATEGORY_NOT_EXIST, "The category is not found.");
                    return;
                }

                // The client's MD5 must equal the stored one unless IgnoreMD5 is set;
                // string.Equals compares ordinally and treats two nulls as equal.
                if (!info.IgnoreMD5 && !string.Equals(cateObj.MD5, info.MD5)) {
                    result.Failed(WSRetCode.CATEGORY_MD5_INVALID, "Invalid MD5 of category. They are not matched between client and server.");
                    return;
                }

                var permiRepo = new PermissionRepository(db);
                // This uses the same READ_WRITE and CREATE_CHILD mask as delete, and a refusal
                // reuses the create no-right code.
                var perRet = permiRepo.CheckIfAccountHasPermission(accountGuid, curGuid, WCCPermissionType.READ_WRITE | WCCPermissionType.CREATE_CHILD);
                if (perRet != RetCode.SUCCESS) {
                    result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "No permission to update this category information.");
                    return;
                }

                // The row version is checked after permission; with IgnoreRowVersion set, any
                // value the client sends is accepted.
                if (!info.IgnoreRowVersion && !string.Equals(cateObj.RowVersion, info.RowVersion)) {
                    result.Failed(WSRetCode.CATEGORY_ROW_VERSION_INVALID, "Invalid row version. Reject update operation.");
                    return;
                }

                // The stored row version takes the client's value in both cases: after a passing
                // check it is unchanged, and with IgnoreRowVersion it becomes whatever the client
                // sent.
                cateObj.RowVersion = info.RowVersion;

                // A null or empty description or name leaves the stored value as it is, so an
                // update cannot set the description to empty.
                if (!string.IsNullOrEmpty(info.CategoryDescription)) {
                    cateObj.Description = info.CategoryDescription;
                }

                if (!string.IsNullOrEmpty(info.Name)) {
                    cateObj.CategoryName = info.Name;
                }

                // Update is given the current UTC time; on success the result is filled from the
                // stored category before Done, and a name clash under the same parent is reported
                // as a duplicate.
                perRet = cateRepo.Update(cateObj, DateTime.UtcNow);
                if (perRet == RetCode.SUCCESS){
                    this.PostAction_FillResultInfos(db, accountGuid, WSCategoryOperationType.UPDATE, curGuid, result);
                    result.Done("Success");
                }
                else if (RetCode.DUPLICATE_CATEGORY_UNDER_PARENT == perRet) {
                    result.Failed(WSRetCode.CATEGORY_DUPLICATE, "One category, which shares the same parent, has the same Name.");
                }
                else {
                    // Other codes become a generic FAIL in the result instead of an exception,
                    // unlike create.
                    result.Failed(WSRetCode.FAIL, "It failed.");
                }
            }
        }

        private void OpCategory_Delete(Guid accountGuid, WSCategoryOpRequest request, WSCategoryOpResult result) {

            // Checks run in this order: row exists, permission, no contacts, no child categories,
            // MD5, row version. The first one that fails decides the error code, so a non-empty
            // category is reported before any version mismatch.
            WSDeleteCategoryInfo info = request.DoDelete;

            Guid curGuid;
            if (!info.Guid.VerifyGuid<WSCategoryOpResult>(result, out curGuid)) {
                return;
            }

            using (WCCDbContext db = new WCCDbContext()) {
                var cateRepo = new CategoryRepository(db);
                cateRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(WSSystemLogCore.DoPostAction);

                var cateObj = cateRepo.GetByGuid(curGuid);
                if (null == cateObj) {
                    result.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "Failed to get the category by guid.");
                    return;
                }

                var permiRepo = new PermissionRepository(db);
                var perRet = permiRepo.CheckIfAccountHasPermission(accountGuid, curGuid, WCCPermissionType.READ_WRITE | WCCPermissionType.CREATE_CHILD);
                if (perRet != RetCode.SUCCESS) {
                    result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "Has no right to delete this category.");
                    return;
                }

                // AnyContact and AnyChildren must both be false, so only an empty leaf category
                // can be deleted.
                var anyContacts = cateRepo.AnyContact(curGuid);
                if (anyContacts == true) {
                    result.Failed(WSRetCode.CATEGORY_NOT_EMPTY_QUERY, "This category has contacts. It is not empty.");
                    return;
                }
                var anyChildren = cateRepo.AnyChildren(curGuid);
                if (anyChildren == true) {
                    result.Failed(WSRetCode.CATEGORY_HAS_CHILDREN, "The category has sub categories below. It is not empty.");
                    return;
                }

                // MD5 and row version are compared as in update, and each can be skipped through
                // its Ignore flag.
                if (!info.IgnoreMD5 && !string.Equals(cateObj.MD5, info.MD5)) {
                    result.Failed(WSRetCode.CATEGORY_MD5_INVALID, "Invalid MD5 of category. They are not matched between client and server.");
                    return;
                }

                if (!info.IgnoreRowVersion && !string.Equals(cateObj.RowVersion, info.RowVersion)) {
                    result.Failed(WSRetCode.CATEGORY_ROW_VERSION_INVALID, "The RowVersions between server and client are not the same. It was modified by someone else.");
                    return;
                }

                // After Delete, the DELETE op type makes PostAction_FillResultInfos set only the
                // type and guid, so nothing is read from the removed row.
                cateRepo.Delete(cateObj);
                this.PostAction_FillResultInfos(db, accountGuid, WSCategoryOperationType.DELETE, curGuid, result);                

                result.Done("Success");
            }
        }

        private void OpCategory_CreateByRelativePath(Guid accountGuid, WSCategoryOpRequest request, WSCategoryOpResult result) {

            WSCreateRelativeCategoryInfo info = request.DoCreateByRelativePath;

            // info.Guid is the starting category that the relative path is taken from, and it must
            // parse before anything else.
            Guid startGuid;
            if (!info.Guid.VerifyGuid<WSCategoryOpResult>(result, out startGuid)) {
                return;
            }

            // Every path segment is validated before any context opens; the first invalid name
            // marks the result failed and nothing is created. An empty path runs no check.
            foreach (var item in info.RelativePath) {
                if (!this._CheckCategoryNameFormat<WSCategoryOpResult>(item, result)) {
                    return;
                }
            }

            using (WCCDbContext db = new WCCDbContext()) {
                var cateRepo = new CategoryRepository(db);
                cateRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(WSSystemLogCore.DoPostAction);

                // The starting category must exist before the path is processed.
                var bCheck = cateRepo.IsCategoryExist(startGuid);
                if (!bCheck) {
                    result.Failed(WSRetCode.CATEGORY_NOT_EXIST, "Failed to find the category by guid.");
                    return;
                }

                var perRepo = new PermissionRepository(db);

                // This permission predicate is handed to the repository, which can check any
                // category it needs against the same READ_WRITE and CREATE_CHILD mask; a refusal
                // comes back as NO_PERMISSION.
                Func<Guid, bool> hasPermi = delegate(Guid chkGuid) {
                    var ret = perRepo.CheckIfAccountHasPermission(accountGuid, chkGuid, WCCPermissionType.READ_WRITE | WCCPermissionType.CREATE_CHILD);
                    return ret == RetCode.SUCCESS;
                };

                // This per-category callback is handed to the repository. It acts only on
                // CREATE_FAVORITE, adding a favorite link for the category it receives through
                // PostAction_CreateCategory_HandleOptions, which also saves.
                Action<WCDatabase.Models.ContactCategory> perAddCategory = delegate(WCDatabase.Models.ContactCategory curCate) {

                    if (info.Option.HasFlag(WSCreateCategoryOptionEnum.CREATE_FAVORITE)) {
                        this.PostAction_CreateCategory_HandleOptions(db, accountGuid, curCate.Guid, WSCreateCategoryOptionEnum.CREATE_FAVORITE);
                    }
                };

                WCDatabase.Models.ContactCategory tmpAvailObj = null;
                // The repository receives the start guid, the path, both delegates and the
                // AutoAvoidNameConfliction flag, and passes out in tmpAvailObj the category whose
                // guid the rest of the method uses.
                var retTmp = cateRepo.CreateOrGetCategoryByPath(startGuid, info.RelativePath, hasPermi, perAddCategory, info.AutoAvoidNameConfliction, out tmpAvailObj);
                if (RetCode.NO_PERMISSION == retTmp) {
                    result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "No permission to create categories.");
                    return;
                }
                // Any other failure code marks the result failed and returns.
                if (RetCode.DUPLICATE_CATEGORY_UNDER_PARENT == retTmp) {
                    result.Failed(WSRetCode.CATEGORY_DUPLICATE, "Failed to create. There is one duplicate category with the same name under the parent.");
                    return;
                }
                if (RetCode.DEPTH_LIMIT_EXCEED == retTmp) {
                    result.Failed(WSRetCode.DEPTH_LIMIT_EXCEED, "Failed to create. Exceed the depth limit.");
                    return;
                }
                if (retTmp != RetCode.SUCCESS) {
                    result.Failed(WSRetCode.FAIL, "Failed to create categories. " + retTmp.ToString());
                    return;
                }

                // Changes from processing the path are saved before the usual link is added and
                // before the result is filled, so the final category can be read back.
                db.SaveChanges();

                // Unlike the favorite link, the usual link is requested only for the category
                // returned in tmpAvailObj, not for each category passed to the callback.
                if (info.Option.HasFlag(WSCreateCategoryOptionEnum.CREATE_USUAL)) {
                    this.PostAction_CreateCategory_HandleOptions(db, accountGuid, tmpAvailObj.Guid, WSCreateCategoryOptionEnum.CREATE_USUAL);
                }

                // The result describes only the category returned for the whole path, under the
                // CREATE_BY_MULTI_RELATIVE op type.
                this.PostAction_FillResultInfos(db, accountGuid, WSCategoryOperationType.CREATE_BY_MULTI_RELATIVE, tmpAvailObj.Guid, result);

                result.Done("Success");
            }
        }

        /// <summary>
        /// opType : "query" : 
        ///         given "guid" , then query the related information.
        /// </summary>
        private void OpCategory_Query(Guid accountGuid, WSCategoryOpRequest request, WSCategoryOpResult result) {

            // Query needs a parsable guid, an existing category and READ permission, in that
            // order.
            WSQueryInfo info = request.DoQuery;
            Guid curGuid;
            if (!info.Guid.VerifyGuid<WSCategoryOpResult>(result, out curGuid)) {
                return;
            }

            using (WCCDbContext db = new WCCDbContext()) {
                var cateRepo = new CategoryRepository(db);
                var bCheck = cateRepo.IsCategoryExist(curGuid);
                if (!bCheck) {
                    result.Failed(WSRetCode.CATEGORY_NOT_EXIST, "Failed to find the category by guid.");
                    return;
                }

                var perRepo = new PermissionRepository(db);
                var ret = perRepo.CheckIfAccountHasPermission(accountGuid, curGuid, WCCPermissionType.READ);
                if (ret != RetCode.SUCCESS) {
                    result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "No READ permission to this category.");
                    return;
                }

                // Nothing is written here; the response is filled from the stored category and the
                // account's links and permission.
                this.PostAction_FillResultInfos(db, accountGuid, WSCategoryOperationType.QUERY, curGuid, result);

                result.Done("Success");
            }
        }

        /// <summary>
        /// Removes the account's favorite or usual links listed by guid. A missing account fails
        /// the whole result before any per-item entry is created.
        /// </summary>
        public void RemoveCategoryLink(Guid accountGuid, WSCategoryTypeEnum type, WSMultiGuidRequest request, WSMultiCategoryInfoResult result) {

            using (WCCDbContext db = new WCCDbContext()) {
                var accRepo = new AccountRepository(db);

                var check = accRepo.IsAccountExist(accountGuid);
                if (!check) {
                    result.Failed(WSRetCode.CORE_LOGIN_ACCOUNT_LOST, "The login account is lost.");
                    return;
                }

                var favRepo = new FavoriteCategoryV11Repository(db);
                var usuRepo = new UsualCategoryRepository(db);
                WSCategoryInfoResult itemResult;
                Guid linkGuid;

                foreach (var item in request.GuidList) {

                    // Each entry starts with Success false and is added to ResultSet before guid
                    // verification, so every requested guid gets an entry even when it fails to
                    // parse; Guid echoes the requested link guid.
                    itemResult = new WSCategoryInfoResult();
                    itemResult.RequestGuid = item;
                    itemResult.Guid = item;
                    itemResult.Type = type;
                    itemResult.Success = false;

                    result.ResultSet.Add(itemResult);
                    
                    if (item.VerifyGuid<WSCategoryInfoResult>(itemResult, out linkGuid)) {

                        // The type comes from the method argument and is the same for every item,
                        // so a public type fails each item individually instead of the batch.
                        if (itemResult.Type == WSCategoryTypeEnum.CATE_TYPE_FAVORITE) {
                            _RemoveFavoriteCategoryLink(accountGuid, favRepo, itemResult, linkGuid);
                        }
                        else if (itemResult.Type == WSCategoryTypeEnum.CATE_TYPE_USUAL) {
                            _RemoveUsualCategoryLink(accountGuid, usuRepo, itemResult, linkGuid);
                        }
                        else {
                            itemResult.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "Unsupported category type.");
                        }
                    }
                }

                // The batch is marked Done even when every item failed; per-item outcomes are kept
                // in ResultSet.
                result.Done("Success");
            }
        }

        #region helper method for favorite category

        /// <summary>
        /// Checks that the link exists for this account before deleting it by guid. A not-exist
        /// code from the delete is still mapped to FAVORITE_CATEGORY_NOT_EXIST, and any other
        /// non-success code becomes CORE_LOGIN_ACCOUNT_LOST with the code in the message.
        /// </summary>
        private static void _RemoveFavoriteCategoryLink(Guid accountGuid, FavoriteCategoryV11Repository favRepo, WSCategoryInfoResult itemResult, Guid itemGuid) {
            if (!favRepo.IsExist(accountGuid, itemGuid)) {
                itemResult.Failed(WSRetCode.FAVORITE_CATEGORY_NOT_EXIST, "The favorite category is not found.");
            }
            else {
                var ret = favRepo.Delete(itemGuid, true);
                if (RetCode.FAVORITE_CATEGORY_DELETE_FAIL_NOT_EXIST == ret) {
                    itemResult.Failed(WSRetCode.FAVORITE_CATEGORY_NOT_EXIST, "The category is not found.");
                }
                else if (ret == RetCode.SUCCESS) {
                    itemResult.Done("Success");
                }
                else {
                    itemResult.Failed(WSRetCode.CORE_LOGIN_ACCOUNT_LOST, "Unexpected error. " + ret.ToString());
                }
            }
        }

        #endregion

        #region helper method for usual category

        /// <summary>
        /// This has the same shape for usual links, with USUAL_CATEGORY_NOT_EXIST used both for the
        /// pre-check and for the delete's not-exist code.
        /// </summary>
        private static void _RemoveUsualCategoryLink(Guid accountGuid, UsualCategoryRepository usuRepo, WSCategoryInfoResult itemResult, Guid itemGuid) {
            if (!usuRepo.IsExist(accountGuid, itemGuid)) {
                itemResult.Failed(WSRetCode.USUAL_CATEGORY_NOT_EXIST, "The category is not found.");
            }
            else {
                var ret = usuRepo.Delete(itemGuid, true);
                if (RetCode.USUAL_CATEGORY_DELETE_FAIL_NOT_EXIST == ret) {
                    itemResult.Failed(WSRetCode.USUAL_CATEGORY_NOT_EXIST, "The category is not found.");
                }
                else if (ret == RetCode.SUCCESS) {
                    itemResult.Done("Success");
                }
                else {
                    itemResult.Failed(WSRetCode.CORE_LOGIN_ACCOUNT_LOST, "Unexpected error. " + ret.ToString());
                }
            }
        }

        #endregion

        /// <summary>
        /// Unlike removal, a missing account throws here instead of failing the result.
        /// </summary>
        public void CreateCategoryLink(Guid accountGuid, WSCategoryTypeEnum type, WSMultiGuidRequest request, WSMultiCategoryInfoResult result) {

            using (WCCDbContext db = new WCCDbContext()) {

                Guid tmp = default(Guid);

                var accRepo = new AccountRepository(db);

                var check = accRepo.IsAccountExist(accountGuid);
                if (!check) {
                    throw new Exception("The login account is lost.");
                }

                // Favorite links also need the account's favorite feature enabled, while the usual
                // type has no such gate; a disabled feature fails the whole batch before any item
                // is added.
                if (type == WSCategoryTypeEnum.CATE_TYPE_FAVORITE) {
                    check = accRepo.IsFavoriteEnabled(accountGuid);
                    if (!check) {
                        result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "This account has no right to access favorite function.");
                        return;
                    }
                }

                var usuRepo = new UsualCategoryRepository(db);
                var favRepo = new FavoriteCategoryV11Repository(db);
                RetCode ret = RetCode.NOP;
                WSCategoryInfoResult itemResult;
                Guid categoryGuid;

                // Each entry starts unsuccessful and is added before verification. Its Guid is set
                // only on success, to the new link guid, so a failed entry carries only
                // RequestGuid and Type.
                foreach (var item in request.GuidList) {

                    itemResult = new WSCategoryInfoResult();
                    itemResult.RequestGuid = item;
                    itemResult.Type = type;
                    itemResult.Success = false;

                    result.ResultSet.Add(itemResult);
                    
                    if (item.VerifyGuid<WSCategoryInfoResult>(itemResult, out categoryGuid)) {

                        if (type == WSCategoryTypeEnum.CATE_TYPE_USUAL) {
                            // Add and Create are called with false, and one SaveChanges after the
                            // loop covers the whole batch. NO_PERMISSION and NOT_EXIST_CATEGORY
                            // get their own codes, and any other failure becomes
                            // CATEGORY_QUERY_FAIL.
                            ret = usuRepo.Add(accountGuid, categoryGuid, out tmp, false);
                            switch (ret) {
                                case RetCode.NO_PERMISSION:
                                    itemResult.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "Permission denied. The account has no READ permission to this category.");
                                    break;
                                case RetCode.NOT_EXIST_CATEGORY:
                                    itemResult.Failed(WSRetCode.CATEGORY_NOT_EXIST, "The category is not exist.");
                                    break;
                                case RetCode.SUCCESS:
                                    itemResult.Guid = new WSGuid(tmp);
                                    itemResult.Done("Success");
                                    break;
                                default:
                                    itemResult.Failed(WSRetCode.CATEGORY_QUERY_FAIL, "un-expected error. " + ret.ToString());
                                    break;
                            } /* end of switch */

                        }
                        else if (type == WSCategoryTypeEnum.CATE_TYPE_FAVORITE) {

                            ret = favRepo.Create(accountGuid, categoryGuid, out tmp, false);
                            switch (ret) {
                                case RetCode.NO_PERMISSION:
                                    itemResult.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "Permission denied. The account has no READ permission to this category.");
                                    break;
                                case RetCode.NOT_EXIST_CATEGORY:
                                    itemResult.Failed(WSRetCode.CATEGORY_NOT_EXIST, "The category is not exist.");
                                    break;
                                case RetCode.SUCCESS:
                                    itemResult.Guid = new WSGuid(tmp);
                                    itemResult.Done("Success");
                                    break;
                                default:
                                    itemResult.Failed(WSRetCode.CATEGORY_QUERY_FAIL, "un-expected error. " + ret.ToString());
                                    break;
                            }
                        }
                        else {
                            itemResult.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "Invalid category type. It is not supported.");
                        }
                    }
                }

                // Saves once for all items processed above, then marks the batch Done whatever the
                // item outcomes.
                db.SaveChanges();
                result.Done("Success");
            }
        }

        /// <summary>
        /// Builds one count result per requested guid, in request order, each computed by
        /// GetCategoryCount with its own context; the batch is marked Done whatever the item
        /// outcomes.
        /// </summary>
        public void GetMultiCategoryCount(Guid accountGuid, WSCategoryTypeEnum type, WSMultiGuidRequest request, WSMultiCategoryCountResult result) {

            foreach (var item in request.GuidList) {
                WSCategoryCountResult itemResult = new WSCategoryCountResult();
                this.GetCategoryCount(accountGuid, type, item, itemResult);
                result.ResultSet.Add(itemResult);
            }

            result.Done("Success");
        }

        /// <summary>
        /// Guid and Type are copied into the result only after the guid parses, so an invalid entry
        /// carries neither.
        /// </summary>
        public void GetCategoryCount(Guid accountGuid, WSCategoryTypeEnum type, WSGuid item, WSCategoryCountResult result) {

            Guid curGuid;
            if (!item.VerifyGuid<WSCategoryCountResult>(result, out curGuid)) {
                return;
            }

            result.Guid = item;
            result.Type = type;

            // This is the shared success path: it stores the count and marks Done. The local count
            // starts at -1 and reaches the result only through this delegate.
            Action<int> completeWithSuccessCount = delegate(int count) {
                result.Count = count;
                result.Done("Success");
            };

            using (var db = new WCCDbContext()) {
                var cateRepo = new CategoryRepository(db);
                int count = -1;

                // For a public category this method checks existence and READ permission itself
                // before counting contacts.
                if (type == WSCategoryTypeEnum.CATE_TYPE_PUBLIC) {

                    var isCategoryExist = cateRepo.IsCategoryExist(curGuid);
                    if (false == isCategoryExist) {
                        result.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "Failed to find the public category.");
                        return;
                    }

                    // has the right to query.
                    var perRepo = new PermissionRepository(db);
                    var check = perRepo.CheckIfAccountHasPermission(accountGuid, curGuid, WCCPermissionType.READ);
                    if (check != RetCode.SUCCESS) {
                        result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "No READ permission to this category.");
                        return;
                    }

                    count = cateRepo.ContactCount(curGuid);
                    completeWithSuccessCount(count);
                }
                else if (type == WSCategoryTypeEnum.CATE_TYPE_FAVORITE) {
                    // For the favorite and usual types, existence and permission are left to the
                    // repository, whose return codes map to the failures below.
                    var ret = cateRepo.ContactCountByFavoriteCategory(accountGuid, curGuid, out count);
                    if (RetCode.SUCCESS == ret) {
                        completeWithSuccessCount(count);
                    }
                    else if (RetCode.FAVORITE_CATEGORY_NOT_EXIST == ret) {
                        result.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "Failed to find the favorite category.");
                    }
                    else if (RetCode.NO_PERMISSION == ret) {
                        result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "No permission to this category.");
                    }
                }
                else if (type == WSCategoryTypeEnum.CATE_TYPE_USUAL) {
                    var ret = cateRepo.ContactCountByUsualCategory(accountGuid, curGuid, out count);
                    if (RetCode.SUCCESS == ret) {
                        completeWithSuccessCount(count);
                    } else if (RetCode.USUAL_CATEGORY_NOT_EXIST == ret) {
                        result.Failed(WSRetCode.FAIL_GET_CATEGORY_BY_GUID, "Failed to find the usual category.");
                    } else if (RetCode.NO_PERMISSION == ret) {
                        result.Failed(WSRetCode.CATEGORY_CREATE_FAIL_NO_RIGHT, "No permission to this category.");
                    }
                }

            }
        }
    }
}
