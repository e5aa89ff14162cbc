/*
 * Serves the public-card pages as MVC actions that return partial views or JSON. The actions list
 * the public category tree and its contacts, maintain an account's usual and favorite category
 * lists, create, rename and delete categories, and move, copy and delete contacts in batches. Each
 * action reads the caller's account guid first and opens its own WCCDbContext. Actions that change
 * categories or contacts check permissions through PermissionRepository before touching data.
 * Category edits run in steps: a dialog action loads RowVersion and MD5 into a
 * CategoryOperationViewModel, and SubmitCategoryMethod dispatches on OpMode. An MD5 mismatch parks
 * the submitted model in CategoryEditSession and returns ErrorOptimisticLocking, after which
 * CategoryOperationConflict can drop it or replay it against fresh values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Transactions;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json;
using System.Web.Mvc;

using WCDatabase;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WorldCardCloud.Sessions;
using WorldCardCloud.Helpers;
using WorldCardCloud.Custom;

using WCException;
using WorldCardCloud.ViewModels;
using System.IO;

using Microsoft.CSharp.RuntimeBinder;

namespace WorldCardCloud.Controllers
{
    /// <summary>
    /// The attribute on the class applies to every action below, including those that carry no
    /// attributes of their own.
    /// </summary>
    [CustomAuthorize]
    public class PublicCardController : BaseController
    {
        /// <summary>
        /// One static logger shared by all requests, named after this controller's type, which is
        /// found through reflection.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Answers only POST and renders the default partial view without a model.
        /// </summary>
        [HttpPost]
        public ActionResult Index()
        {
            // Return view
            return PartialView();
        }

        /// <summary>
        /// GetCategoryList
        /// </summary>
        /// <returns>Json(List(CategoryNodeViewModel))</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GetPublicCategories()
        {
            // The account is looked up in its own short-lived context before any tree is built;
            // the returned account is not kept, so this step matters only for what
            // GetAccountByGuid does when the guid matches no account.
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();

            // Check if current account exists
            using (WCCDbContext dbContext = new WCCDbContext())
            using (AccountRepository accountRepo = new AccountRepository(dbContext))
            {
                // Check if account is exist
                accountRepo.GetAccountByGuid(loginAccountGuid);
            }

            // The nested CategoryNodeViewModel list built by this helper, called with null, is
            // serialized as is.
            List<CategoryNodeViewModel> entireResult = this.CATE_DNT_GetTreeUnderSpecifiedPubCate(null);
            JsonResult result = Json(entireResult);
            // JsonResult serializes through JavaScriptSerializer, whose default recursion limit is
            // 100; raising it to 2048 lets a deeply nested category tree serialize instead of the
            // serializer throwing on depth.
            result.RecursionLimit = 2048;
            return result;
        }

        /// <summary>
        /// GetContacts
        /// </summary>
        /// <returns>Json(List(ContactSummary))</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GetPublicContacts(string cGuid,
                                      int rows, int page,
                                      string search, string sidx, string sord)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();

            // Get target category guid from string
            Guid categoryGuid;
            // Nothing is read from the database until the category guid parses; a malformed cGuid
            // throws ArgumentException with the category-not-found message before any query runs.
            if (!Guid.TryParse(cGuid, out categoryGuid))
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_CategoryNotFound_Msg);
            }

            // Get data from database
            List<WCContactSummary> entireResult;
            WCContactSummaryPageInfo pageInfo;
            // GetContactSummaryList fills both out values: the page of summaries and its paging
            // info. The rows, page, search, sidx and sord arguments pass through unchanged, and
            // PUBLIC_PATH is passed as the path type for categoryGuid.
            GetContactSummaryList(loginAccountGuid, categoryGuid,
                                  WCCategoryPathType.PUBLIC_PATH,
                                  rows, page,
                                  search, sidx, sord,
                                  out entireResult, out pageInfo);

            // Assemble grid control compatible structure
            // Filter the info and convert it to view's structure
            object jsonData = ContactListHelper.RetrieveData(entireResult, pageInfo);

            // The action is POST-only, so Json needs no JsonRequestBehavior.AllowGet.
            return Json(jsonData);
        }

        #region Category Operations
        #region Usual Category
        /// <summary>
        /// GetUsualCategories
        /// </summary>
        /// <returns>Json(List(CategoryNodeViewModel))</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GetUsualCategories()
        {
            // This guid drives both the list of usual categories and the per-category permission
            // lookups below.
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();

            PermissionRepository permissionRepo;
            UsualCategoryRepository usualCateRepo;
            // Both repositories share this one context; they are disposed by hand near the end,
            // before the context itself is disposed when the using block ends.
            using (var dbContext = new WCCDbContext())
            {
                // Use existing db context
                permissionRepo = new PermissionRepository(dbContext);
                usualCateRepo = new UsualCategoryRepository(dbContext);

                // ToList runs the query now, so the projection below works on loaded entities
                // rather than composing more SQL.
                List<WCUsualCategory> usualCateList = usualCateRepo.GetAvailableList(loginAccountGuid).ToList();
            
                // Initial result model
                List<CategoryNodeViewModel> _ret = (from c in usualCateList
                                                    select new CategoryNodeViewModel
                                                    {
                                                        // Each usual category becomes an inactive tree node
                                                        // keyed by its category guid string and carrying its
                                                        // public path; permission is filled in by the loop
                                                        // below.
                                                        title = c.Name,
                                                        key = c.CategoryGuid.ToString(),
                                                        activate = false,
                                                        path = c.PublicCategoryPath
                                                    }).ToList<CategoryNodeViewModel>();

                // Nodes to drop are collected first and removed after the loop, because removing
                // from _ret while enumerating it with foreach would throw
                // InvalidOperationException.
                List<CategoryNodeViewModel> removeList = new List<CategoryNodeViewModel>();
                foreach (CategoryNodeViewModel catNode in _ret)
                {
                    Guid catGuid;
                    // If any key fails to parse, the whole response becomes an empty list rather
                    // than just skipping that node.
                    if (!Guid.TryParse(catNode.key, out catGuid))
                    {
                        return Json(new List<CategoryNodeViewModel>());
                    }
                    // Get account's permission
                    WCCPermissionType permission = permissionRepo.GetAccountPermission(loginAccountGuid, catGuid);
                    // The full permission bit set is sent to the client as a long, so the client
                    // also receives flags beyond the one tested here.
                    catNode.permission = (long)permission;
                    // HasFlag keeps only nodes whose permission includes CATE_FAVORITE_CATEGORY;
                    // for example, a category in the usual list whose permission lacks that bit is
                    // dropped from the response.
                    if (!permission.HasFlag(WCCPermissionType.CATE_FAVORITE_CATEGORY))
                    {
                        removeList.Add(catNode);
                    }
                }
                foreach (CategoryNodeViewModel removeItem in removeList)
                {
                    _ret.Remove(removeItem);
                }

                // The repositories were not created in using blocks, so they are disposed here,
                // while the shared context is still open.
                if (null != permissionRepo)
                {
                    permissionRepo.Dispose();
                    permissionRepo = null;
                }

                if (null != usualCateRepo)
                {
                    usualCateRepo.Dispose();
                    usualCateRepo = null;
                }

                // The response is built from the filtered list before the context closes, but by
                // now the list holds only view models.
                return Json(_ret);
            }
        }

        /// <summary>
        /// addFavoriteCategory
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [WCHandleError]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddUsualCategory(string cGuid)
        {
            #region Request parameters checker
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();

            // Get target category guid from string
            Guid categoryGuid;
            // A cGuid that does not parse throws ArgumentException before any database work.
            if (!Guid.TryParse(cGuid, out categoryGuid))
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_CategoryNotFound_Msg);
            }
            #endregion

            // Existence is checked in its own context, which is disposed before the add opens a
            // second one, so the check and the add do not share a unit of work.
            using (WCCDbContext dbContext = new WCCDbContext())
            using (CategoryRepository categoryRepo = new CategoryRepository(dbContext))
            {
                if (!categoryRepo.IsCategoryExist(categoryGuid))
                {
                    // A missing category is reported with the conflict message, not the not-found
                    // message.
                    throw new ArgumentException(WCResources.Resource.IDS_Error_Conflict_Msg);
                }
            }


            using (WCCDbContext dbContext = new WCCDbContext())
            using (UsualCategoryRepository usualCateRepo = new UsualCategoryRepository(dbContext))
            {
                // Add fills createdGuid with the new record's guid, but that guid is not part of
                // the response.
                Guid createdGuid = Guid.Empty;
                var retAdd = usualCateRepo.Add(loginAccountGuid, categoryGuid, out createdGuid);
                // Any code other than SUC is returned to the client as retCode with success false
                // instead of throwing, so callers must check success.
                if (RetCode.SUC != retAdd)
                {
                    return Json(new
                    {
                        success = false,
                        retCode = retAdd
                    });
                }
                else
                {
                    // Success carries no data; the client only learns that the add went through.
                    return Json(new
                    {
                        success = true,
                    });
                }
            }
        }

        /// <summary>
        /// deleteFavoriteCategory
        /// </summary>
        /// <returns>Json(List(CategoryNodeViewModel))</returns>
        /// <response code="200"></response>
        [WCHandleError]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult RemoveUsualCategory(string cGuid)
        {
            #region Request parameters checker
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();

            // Get target category guid from string
            Guid categoryGuid;
            // Same parsing rule as AddUsualCategory.
            if (!Guid.TryParse(cGuid, out categoryGuid))
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_CategoryNotFound_Msg);
            }
            #endregion

            // Unlike AddUsualCategory, one context is shared here: the category repository is
            // disposed after the existence check, and the usual-category repository then works on
            // the same context.
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                using (CategoryRepository categoryRepo = new CategoryRepository(dbContext))
                {
                    if (!categoryRepo.IsCategoryExist(categoryGuid))
                    {
                        throw new ArgumentException(WCResources.Resource.IDS_Error_Conflict_Msg);
                    }
                }

                using (UsualCategoryRepository usualCateRepo = new UsualCategoryRepository(dbContext))
                {
                    WCUsualCategory usualCateInfo;
                    // Get usual category guid
                    usualCateInfo = usualCateRepo.Get(loginAccountGuid, categoryGuid);
                    // Get looks up the usual-category record by account and category; when this
                    // pair has no record, the request throws instead of returning success false.
                    if (null == usualCateInfo)
                    {
                        throw new ArgumentException(WCResources.Resource.IDS_Error_UsualCategoryNotFound_Msg);
                    }

                    // Delete takes the record's own Guid rather than the category guid, which is
                    // why the record is fetched first.
                    var retDel = usualCateRepo.Delete(usualCateInfo.Guid, true);
                    // Failure is reported as success false with the repository's code, the same
                    // response shape as AddUsualCategory.
                    if (RetCode.SUC != retDel)
                    {
                        return Json(new
                        {
                            success = false,
                            retCode = retDel
                        });
                    }
                    else
                    {
                        return Json(new
                        {
                            success = true,
                        });
                    }
                }
            }
        }
        #endregion

        #region Favorite
        /// <summary>
        /// addFavoriteCategory
        /// </summary>
        /// <returns>Partial(_OptionDialog)</returns>
        /// <response code="200"></response>
        [HttpGet]
        public PartialViewResult AddFavoriteCategoryDialog()
        {
            // Both favorite dialogs render OptionFavoriteCategoryDialog, and the isAddFavorite
            // flag in ViewBag tells the view which mode to show.
            ViewBag.isAddFavorite = true;
            return PartialView("OptionFavoriteCategoryDialog");
        }

        /// <summary>
        /// deleteFavoriteCategory
        /// </summary>
        /// <returns>Partial(_OptionDialog)</returns>
        /// <response code="200"></response>
        public PartialViewResult RemoveFavoriteCategoryDialog()
        {
            // This action carries no HTTP verb attribute, so it answers any verb, unlike
            // AddFavoriteCategoryDialog.
            ViewBag.isAddFavorite = false;

            return PartialView("OptionFavoriteCategoryDialog");
        }

        /// <summary>
        /// addFavoriteCategory
        /// </summary>
        /// <returns>Partial(_OptionDialog)</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddFavoriteCategoryMethod(string dataStr)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            // dataStr must be a JSON array of guid strings. The literal "null" deserializes to
            // null and is rejected below, while malformed JSON throws from Json.NET before this
            // method's own checks run.
            IEnumerable<Guid> selectedCategories = JsonConvert.DeserializeObject<IEnumerable<Guid>>(dataStr);

            // failedGuids collects the categories whose Create did not return SUC, and guidData
            // echoes back every requested category.
            var failedGuids = new List<Guid>();
            var finalGuid = new List<Guid>();
            var guidData = new List<Guid>();

            if (null == selectedCategories)
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_JSONParseFailed_Msg);
            }

            // Counted once before the loop; this total drives both the save decision and the
            // result message.
            int targetCount = selectedCategories.Count();
            using (WCCDbContext dbContext = new WCCDbContext())
            using (FavoriteCategoryV11Repository favoriteCateRepo = new FavoriteCategoryV11Repository(dbContext))
            {
                // One createdGuid variable is reused across iterations, so after each Create it
                // holds whatever that call set.
                Guid createdGuid = Guid.Empty;
                // Subscribing HandlePostAction passes the repository's post-action events to the
                // controller's handler for this request.
                favoriteCateRepo.EventAddSystemLog += new FavoriteCategoryV11Repository.PostActionHandler(HandlePostAction);
                foreach (Guid categoryGuid in selectedCategories)
                {
                    // Each category is tried on its own; a failure is recorded and the loop goes
                    // on, so one bad guid does not stop the rest.
                    var retAdd = favoriteCateRepo.Create(loginAccountGuid, categoryGuid, out createdGuid);
                    if (RetCode.SUC != retAdd)
                    {
                        failedGuids.Add(categoryGuid);
                    }
                    // guidData receives every requested guid, failed ones included, so the data
                    // list alone does not tell the client which ones were added.
                    finalGuid.Add(createdGuid);
                    guidData.Add(categoryGuid);
                }
                // SaveChanges runs once for the whole batch and only when at least one Create
                // succeeded; with an empty array, targetCount and the failure count are both 0, so
                // nothing is saved.
                if (failedGuids.Count != targetCount)
                {
                    favoriteCateRepo.SaveChanges();
                }
            }

            // Update finished, return success count
            int successCount = 0;
            int errorTotal = failedGuids.Count;
            // Example: 5 categories requested with 2 failing Create gives successCount 3 and
            // errorTotal 2.
            successCount = targetCount - errorTotal;
            string msg = WCResources.Resource.IDS_PublicCard_AddFavoriteResultMsg;
            // The resource string receives the total, succeeded and failed counts as format
            // arguments 0, 1 and 2; the example above yields 5, 3 and 2.
            return Json(new
            {
                message = string.Format(msg, targetCount, successCount, errorTotal),
                data = guidData,
            });
        }

        /// <summary>
        /// deleteFavoriteCategory
        /// </summary>
        /// <returns>Partial(_OptionDialog)</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult RemoveFavoriteCategoryMethod(string dataStr)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            // Same input rule as AddFavoriteCategoryMethod: a JSON array of guids, with "null"
            // rejected below.
            IEnumerable<Guid> selectedCategories = JsonConvert.DeserializeObject<IEnumerable<Guid>>(dataStr);

            var failedGuids = new List<Guid>();
            var guidData = new List<Guid>();

            if (null == selectedCategories)
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_JSONParseFailed_Msg);
            }

            int targetCount = selectedCategories.Count();

            using (WCCDbContext dbContext = new WCCDbContext())
            using (FavoriteCategoryV11Repository favoriteCateRepo = new FavoriteCategoryV11Repository(dbContext))
            {
                favoriteCateRepo.EventAddSystemLog += new FavoriteCategoryV11Repository.PostActionHandler(HandlePostAction);
                foreach (Guid categoryGuid in selectedCategories)
                {
                    // Records are removed by public category guid for this account; each failure
                    // is recorded and the loop continues.
                    var retDel = favoriteCateRepo.DeleteByPublicCategoryGuid(loginAccountGuid, categoryGuid, true);
                    if (RetCode.SUC != retDel)
                    {
                        failedGuids.Add(categoryGuid);
                    }

                    // Every requested guid is echoed back, failed or not, under the key guid
                    // rather than data as in the add method.
                    guidData.Add(categoryGuid);
                }
                // Same single-save rule as adding: the save is skipped when every delete failed or
                // the array was empty.
                if (failedGuids.Count != targetCount)
                {
                    favoriteCateRepo.SaveChanges();
                }

                // Update finished, return success count
                int successCount = 0;
                // The counts and the JSON are produced before the context is disposed. Example: 4
                // requested with 1 failure reports 4, 3 and 1.
                int errorTotal = failedGuids.Count();
                successCount = targetCount - errorTotal;
                string msg = WCResources.Resource.IDS_PublicCard_RemoveFavoriteResultMsg;
                return Json(new
                {
                    message = string.Format(msg, targetCount, successCount, errorTotal),
                    guid = guidData,
                });
            }
        }
        #endregion
        #endregion

        #region Category operations
        /// <summary>
        /// CreateCategory
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public PartialViewResult CreateCategoryDialog(Guid parentCategoryGuid, bool isFavorite)
        {
            // Permission is checked on the parent, because the new category will be created under
            // it.
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            using (var dbContext = new WCCDbContext())
            using (PermissionRepository permissionRepo = new PermissionRepository(dbContext))
            {
                var retVerify = permissionRepo.CheckIfAccountHasPermission(loginAccountGuid, parentCategoryGuid, WCCPermissionType.CategoryManage);

                // A denial throws WCInvalidOperationException instead of returning JSON, since
                // this action renders a partial view.
                if (RetCode.SUC != retVerify)
                {
                    throw new WCInvalidOperationException(WCResources.Resource.IDS_Error_CardReadPermDeny_Msg);
                }
            }

            // The create form starts with an empty name and RowVersion and no MD5, since no record
            // exists yet; isFavorite becomes IsIncludeFavorite so that submitting can also add the
            // new category to favorites.
            CategoryOperationViewModel viewModel = new CategoryOperationViewModel()
            {
                ParentGuid = parentCategoryGuid,
                OpMode = (int)CategoryOperationMode.CREATE,
                Name = string.Empty,
                IsIncludeFavorite = isFavorite,
                RowVersion = string.Empty
            };

            return PartialView("CategoryOperationDialog", viewModel);
        }

        /// <summary>
        /// UpdateCategory
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [WCHandleError]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public PartialViewResult UpdateCategoryDialog(Guid categoryGuid)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            using (var dbContext = new WCCDbContext())
            {
                using (PermissionRepository permissionRepo = new PermissionRepository(dbContext))
                {
                    // Updating requires manage permission on the category itself, not on its
                    // parent.
                    var retVerify = permissionRepo.CheckIfAccountHasPermission(loginAccountGuid, categoryGuid, WCCPermissionType.CategoryManage);

                    if (RetCode.SUC != retVerify)
                    {
                        throw new WCInvalidOperationException(WCResources.Resource.IDS_Error_CardReadPermDeny_Msg);
                    }
                }

                using (CategoryRepository categoryRepo = new CategoryRepository(dbContext))
                {
                    // The record is fetched before the existence check; either a false
                    // IsCategoryExist or a null result throws the same conflict message.
                    ContactCategory targetCate = categoryRepo.GetByGuid(categoryGuid);

                    if (!categoryRepo.IsCategoryExist(categoryGuid))
                    {
                        throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                    }
                    if (null == targetCate)
                    {
                        throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                    }

                    // RowVersion and MD5 are copied into the form so that a later submit can
                    // compare MD5 with the stored value and detect an edit made by someone else in
                    // between.
                    CategoryOperationViewModel viewModel = new CategoryOperationViewModel()
                    {
                        Guid = targetCate.Guid,
                        OpMode = (int)CategoryOperationMode.UPDATE,
                        Name = targetCate.CategoryName,
                        RowVersion = targetCate.RowVersion,
                        MD5 = targetCate.MD5
                    };

                    return PartialView("CategoryOperationDialog", viewModel);
                }
            }
        }
        
        /// <summary>
        /// DeleteCategory
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [WCHandleError]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public PartialViewResult DeleteCategoryDialog(Guid categoryGuid)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            using (var dbContext = new WCCDbContext())
            {
                using (PermissionRepository permissionRepo = new PermissionRepository(dbContext))
                {
                    // Same permission rule as the update dialog.
                    var retVerify = permissionRepo.CheckIfAccountHasPermission(loginAccountGuid, categoryGuid, WCCPermissionType.CategoryManage);

                    if (RetCode.SUC != retVerify)
                    {
                        throw new WCInvalidOperationException(WCResources.Resource.IDS_Error_CardReadPermDeny_Msg);
                    }
                }

                using (CategoryRepository categoryRepo = new CategoryRepository(dbContext))
                {
                    ContactCategory targetCate = categoryRepo.GetByGuid(categoryGuid);

                    if (!categoryRepo.IsCategoryExist(categoryGuid))
                    {
                        throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                    }
                    if (null == targetCate)
                    {
                        throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                    }

                    // Same model as the update dialog but with OpMode DELETE, rendered by the
                    // separate CategoryDeleteDialog view; the MD5 it carries is compared again
                    // before deletion.
                    CategoryOperationViewModel viewModel = new CategoryOperationViewModel()
                    {
                        Guid = targetCate.Guid,
                        OpMode = (int)CategoryOperationMode.DELETE,
                        Name = targetCate.CategoryName,
                        RowVersion = targetCate.RowVersion,
                        MD5 = targetCate.MD5
                    };

                    return PartialView("CategoryDeleteDialog", viewModel);
                }
            }
        }

        /// <summary>
        /// Submit category operations
        /// CreateCategory : 0
        /// UpdateCategory : 1
        /// DeleteCategory : 2
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [HttpPost]
        [WCHandleError]
        [ValidateAntiForgeryToken]
        public JsonResult SubmitCategoryMethod(CategoryOperationViewModel viewModel)
        {
            // Model validation is checked before the null check, so an invalid model is reported
            // with the verify-failed message.
            if (!ModelState.IsValid)
            {
                throw new ArgumentException(WCResources.Resource.IDS_ContactEdit_Err_VerifyModelFailed_Msg);
            }
            if (null == viewModel)
            {
                throw new ArgumentException(WCResources.Resource.IDS_ContactEdit_Err_ModelNull_Msg);
            }

            Guid loginAccountGuid = GetCurrentLoginAccountGuid();

            CategoryOperationViewModel result = null;
            RetCode retResult = RetCode.UNKNOWN;
            // OpMode arrives as an int and is cast to CategoryOperationMode; any value other than
            // CREATE, UPDATE or DELETE throws NotSupportedException.
            switch ((CategoryOperationMode)viewModel.OpMode)
            {
                case CategoryOperationMode.CREATE:
                    retResult = CategoryOperationCreate(loginAccountGuid, viewModel, out result);
                    break;

                case CategoryOperationMode.UPDATE:
                    retResult = CategoryOperationUpdate(loginAccountGuid, viewModel, out result);
                    break;

                case CategoryOperationMode.DELETE:
                    retResult = CategoryOperationDelete(loginAccountGuid, viewModel, out result);
                    break;

                default:
                    throw new NotSupportedException();
            }

            // Any non-SUC code comes back as success false with retCode. When update or delete
            // returns ErrorOptimisticLocking after an MD5 mismatch, the submitted model is already
            // stored in CategoryEditSession for CategoryOperationConflict.
            if (RetCode.SUC != retResult)
            {
                return Json(new
                {
                    success = false,
                    retCode = retResult
                });
            }

            // result is read only on success, when the helper has filled it; isMvh mirrors
            // IsIncludeFavorite, which only the create helper sets.
            return Json(new
            {
                success = true,
                opMode = result.OpMode,
                guid = result.Guid,
                name = result.Name,
                isMvh = result.IsIncludeFavorite
            });
        }

        /// <summary>
        /// CategoryOperationConflict
        /// CreateCategory-conflict : 100
        /// UpdateCategory-conflict : 101
        /// DeleteCategory-conflict : 102
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [WCHandleError]
        public JsonResult CategoryOperationConflict(bool isOverride)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            // The session holds the model that an update or delete stored when its MD5 did not
            // match.
            CategoryEditSession session = new CategoryEditSession();
            CategoryOperationViewModel inputModel = session.CategoryData;
            // The session slot is cleared right after it is read, so each stored conflict can be
            // resolved once; a second call, or a call with no earlier conflict, throws the session
            // error below.
            session.CategoryData = null;

            if (null == inputModel)
            {
                throw new Exception(WCResources.Resource.IDS_Error_GetDataFromSessionFailed_Msg);
            }

            // Declining the override just returns success false; the pending edit is already gone
            // from the session, so it is dropped.
            if (!isOverride)
            {
                return Json(new
                {
                    success = false,
                });
            }
            else
            {
                using (var dbContext = new WCCDbContext())
                using (CategoryRepository categoryRepo = new CategoryRepository(dbContext))
                {
                    // Overriding reloads the current record and puts its RowVersion and MD5 on the
                    // stored model, so the helper's MD5 comparison passes and the user's edit
                    // replaces whatever changed in the meantime.
                    ContactCategory targetCate = categoryRepo.GetByGuid(inputModel.Guid);

                    // If the category was deleted in the meantime, the replay cannot happen and
                    // the conflict message is thrown.
                    if (null == targetCate)
                    {
                        throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                    }

                    inputModel.RowVersion = targetCate.RowVersion;
                    inputModel.MD5 = targetCate.MD5;
                }

                CategoryOperationViewModel result = null;
                RetCode retResult = RetCode.UNKNOWN;
                // Only UPDATE and DELETE compare MD5 and can park a model, so a stored CREATE, or
                // any other mode, throws NotSupportedException.
                switch ((CategoryOperationMode)inputModel.OpMode)
                {
                    case CategoryOperationMode.UPDATE:
                        if (isOverride)
                        {
                            // If the record changes again between the reload above and this call,
                            // the helper stores the model in the session again and returns
                            // ErrorOptimisticLocking, and the conflict flow can run once more.
                            retResult = CategoryOperationUpdate(loginAccountGuid, inputModel, out result);
                        }
                        break;

                    case CategoryOperationMode.DELETE:
                        if (isOverride)
                        {
                            retResult = CategoryOperationDelete(loginAccountGuid, inputModel, out result);
                        }
                        break;

                    case CategoryOperationMode.CREATE:
                    default:
                        throw new NotSupportedException();
                }

                // Responses here have the same shape as those of SubmitCategoryMethod.
                if (RetCode.SUC != retResult)
                {
                    return Json(new
                    {
                        success = false,
                        retCode = retResult
                    });
                }

                return Json(new
                {
                    success = true,
                    opMode = result.OpMode,
                    guid = result.Guid,
                    name = result.Name,
                    isMvh = result.IsIncludeFavorite
                });
            }
        }

        /// <summary>
        /// 1. Create the category
        /// 2. Create one record of additional information should be updated
        ///    For example: FavoriteCategoryV11
        /// </summary>
        RetCode CategoryOperationCreate(Guid accountGuid, CategoryOperationViewModel inputModel, out CategoryOperationViewModel result)
        {
            // Checks run in order: parent exists, caller may manage the parent, parent loads; each
            // failure throws instead of returning a code.
            if (null == inputModel)
            {
                throw new ArgumentException(WCResources.Resource.IDS_ContactEdit_Err_ModelNull_Msg);
            }

            // result is created before any work, so it is non-null on every return path.
            result = new CategoryOperationViewModel();
            using (var dbContext = new WCCDbContext())
            {
                CategoryRepository categoryRepo = new CategoryRepository(dbContext);
                PermissionRepository permissionRepo = new PermissionRepository(dbContext);
                // Subscribing HandlePostAction passes the category repository's post-action events
                // to the controller's handler.
                categoryRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(HandlePostAction);

                Guid parentGuid = inputModel.ParentGuid;

                // Check category existence
                bool isParentExist = categoryRepo.IsCategoryExist(parentGuid);

                if (!isParentExist)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                }

                // Check permssion
                var retVerify = permissionRepo.CheckIfAccountHasPermission(accountGuid, parentGuid, WCCPermissionType.CategoryManage);
                if (RetCode.SUC != retVerify)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_CategoryManagePermDeny_Msg);
                }

                ContactCategory parentCate = categoryRepo.GetByGuid(parentGuid);

                if (null == parentCate)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_CategoryNotFound_Msg);
                }

                // The new category is built from the submitted name only; InsertTo decides how it
                // is placed under parentCate.
                ContactCategory cateData = new ContactCategory(inputModel.Name);

                var retCode = categoryRepo.InsertTo(parentCate, cateData);

                // The favorite record is created only when the insert succeeded and the form asked
                // for it, and it uses the guid that cateData holds after InsertTo.
                if (RetCode.SUC == retCode
                 && true == inputModel.IsIncludeFavorite)
                {
                    FavoriteCategoryV11Repository favoriteCateRepo = new FavoriteCategoryV11Repository(dbContext);
                    Guid createdGuid = Guid.Empty;

                    // Insert this category to favorite
                    retCode = favoriteCateRepo.Create(accountGuid, cateData.Guid, out createdGuid, true);

                    if (RetCode.SUC != retCode)
                    {
                        // A failed favorite create returns its own code, and result still holds
                        // only default values.
                        return retCode;
                    }
                }

                // On success, result echoes the new guid, the parent, the mode, the stored name,
                // the favorite flag and RowVersion, and SubmitCategoryMethod sends these back to
                // the client.
                result.Guid = cateData.Guid;
                result.ParentGuid = parentCate.Guid;
                result.OpMode = inputModel.OpMode;
                result.Name = cateData.CategoryName;
                result.IsIncludeFavorite = inputModel.IsIncludeFavorite;
                result.RowVersion = cateData.RowVersion;

                // retCode is the insert's code, or the favorite create's code when that step ran.
                return retCode;
            }
        }

        RetCode CategoryOperationUpdate(Guid accountGuid, CategoryOperationViewModel inputModel, out CategoryOperationViewModel result)
        {
            if (null == inputModel)
            {
                throw new ArgumentException(WCResources.Resource.IDS_ContactEdit_Err_ModelNull_Msg);
            }

            result = new CategoryOperationViewModel();
            using (var dbContext = new WCCDbContext())
            {
                CategoryRepository categoryRepo = new CategoryRepository(dbContext);
                PermissionRepository permissionRepo = new PermissionRepository(dbContext);
                categoryRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(HandlePostAction);

                // Checks run in order: existence, manage permission, then load; the MD5 is
                // compared only after all of them pass.
                Guid categoryGuid = inputModel.Guid;

                // Check category existence
                bool isCategoryExist = categoryRepo.IsCategoryExist(categoryGuid);

                if (!isCategoryExist)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                }

                // Check permssion
                var retVerify = permissionRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.CategoryManage);
                if (RetCode.SUC != retVerify)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_CategoryManagePermDeny_Msg);
                }

                ContactCategory cateData = categoryRepo.GetByGuid(categoryGuid);

                if (null == cateData)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                }

                // Compare with MD5
                // If different, the model may be modified by other user
                // then warn user
                if (!inputModel.MD5.Equals(cateData.MD5))
                {
                    // inputModel.MD5 must be non-null, since Equals is called on it. On a mismatch
                    // the submitted model, with its new name, is stored in CategoryEditSession and
                    // ErrorOptimisticLocking is returned without changing anything, so
                    // CategoryOperationConflict can replay it later.
                    CategoryEditSession categorySession = new CategoryEditSession();
                    categorySession.CategoryData = inputModel;
                    return RetCode.ErrorOptimisticLocking;
                }

                // Only the name changes; the rest of the loaded entity is saved as it was.
                cateData.CategoryName = inputModel.Name;

                // result is filled only when Update succeeds; on failure the caller gets the code
                // and an empty model.
                var retCode = categoryRepo.Update(cateData);

                if (RetCode.SUC != retCode)
                {
                    return retCode;
                }

                // ParentGuid and IsIncludeFavorite stay at their defaults for an update.
                result.Guid = cateData.Guid;
                result.OpMode = inputModel.OpMode;
                result.Name = cateData.CategoryName;
                result.RowVersion = cateData.RowVersion;

                return retCode;
            }
        }

        RetCode CategoryOperationDelete(Guid accountGuid, CategoryOperationViewModel inputModel, out CategoryOperationViewModel result)
        {
            if (null == inputModel)
            {
                throw new ArgumentException(WCResources.Resource.IDS_ContactEdit_Err_ModelNull_Msg);
            }

            result = new CategoryOperationViewModel();
            using (var dbContext = new WCCDbContext())
            {
                CategoryRepository categoryRepo = new CategoryRepository(dbContext);
                PermissionRepository permissionRepo = new PermissionRepository(dbContext);
                categoryRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(HandlePostAction);

                // Unlike update, this loads the record and compares its MD5 before the existence
                // and permission checks.
                ContactCategory cateData = categoryRepo.GetByGuid(inputModel.Guid);

                if (null == cateData)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                }

                // Compare with MD5
                // If different, the model may be modified by other user
                // then warn user
                if (!inputModel.MD5.Equals(cateData.MD5))
                {
                    // On a mismatch the model is parked in CategoryEditSession for
                    // CategoryOperationConflict, and nothing is deleted.
                    CategoryEditSession categorySession = new CategoryEditSession();
                    categorySession.CategoryData = inputModel;
                    return RetCode.ErrorOptimisticLocking;
                }

                Guid categoryGuid = inputModel.Guid;

                // Check category existence
                bool isCategoryExist = categoryRepo.IsCategoryExist(categoryGuid);

                if (!isCategoryExist)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_Conflict_Msg);
                }

                // Check permssion
                var retVerify = permissionRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.CategoryManage);
                if (RetCode.SUC != retVerify)
                {
                    throw new Exception(WCResources.Resource.IDS_Error_CategoryManagePermDeny_Msg);
                }

                // A category is deleted only when it is empty: any contact in it, or any child
                // category, throws the same has-data message. For example, a category with no
                // contacts but one subcategory is refused.
                bool isContained = false;
                isContained = categoryRepo.AnyContact(cateData.Guid);
                if (isContained)
                {
                    throw new Exception(WCResources.Resource.IDS_Settings_Msg_DelCateFailDueToHaveData);
                }
                isContained = categoryRepo.AnyChildren(cateData.Guid);
                if (isContained)
                {
                    throw new Exception(WCResources.Resource.IDS_Settings_Msg_DelCateFailDueToHaveData);
                }

                // The method reports SUC once Delete returns without throwing; Delete's own result
                // is not examined.
                categoryRepo.Delete(cateData);

                // result carries an empty guid, name and RowVersion, since the record no longer
                // exists.
                result.Guid = Guid.Empty;
                result.OpMode = inputModel.OpMode;
                result.Name = string.Empty;
                result.RowVersion = string.Empty;

                return RetCode.SUC;
            }
        }
        #endregion

        #region Contact operations
        /// <summary>
        /// ChangeCategory
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ChangeCategoryMethod(Guid targetCategoryGuid, string dataStr)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            // dataStr is a JSON array of card guids; "null" is rejected below.
            IEnumerable<Guid> selectedCardGuids = JsonConvert.DeserializeObject<IEnumerable<Guid>>(dataStr);

            var processedCardGuids = new List<Guid>();

            if (null == selectedCardGuids)
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_JSONParseFailed_Msg);
            }

            int targetCount = selectedCardGuids.Count();

            // Only work inside this try is turned into JSON failures; parsing errors above escape
            // as exceptions.
            try
            {
                using (var dbContext = new WCCDbContext())
                {
                    // All three repositories share one context, and each has HandlePostAction
                    // attached.
                    CategoryRepository categoryRepo = new CategoryRepository(dbContext);
                    ContactRepository contactRepo = new ContactRepository(dbContext);
                    PermissionRepository permissionRepo = new PermissionRepository(dbContext);
                    categoryRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(HandlePostAction);
                    contactRepo.EventAddSystemLog += new ContactRepository.PostActionHandler(HandlePostAction);
                    permissionRepo.EventAddSystemLog += new PermissionRepository.PostActionHandler(HandlePostAction);

                    // If the target category does not exist, the loop is skipped and the response
                    // still says success, with every card counted in the third figure.
                    if (categoryRepo.IsCategoryExist(targetCategoryGuid))
                    {
                        // Process changing category procedure
                        foreach (Guid cardGuid in selectedCardGuids)
                        {
                            // Check permission
                            // Move contact to the category
                            if (permissionRepo.CheckIfAccountHasPermissionByContact(loginAccountGuid, cardGuid, WCCPermissionType.CardMove)
                                && RetCode.SUC == permissionRepo.CheckIfAccountHasPermission(loginAccountGuid, targetCategoryGuid, WCCPermissionType.CardMove)
                                && RetCode.SUC != contactRepo.IsContactDeleted(cardGuid))
                            {
                                // A card moves only when three conditions hold: the caller has
                                // CardMove on the card, the caller has CardMove on the target
                                // category, and IsContactDeleted does not return SUC, which this
                                // code treats as meaning the card is deleted.
                                var retmove = categoryRepo.AddContact(targetCategoryGuid, cardGuid);
                                if (retmove)
                                {
                                    // Each successful move is saved at once, so moves made before
                                    // a later exception stay committed even though the response
                                    // then reports failure without the processed list.
                                    categoryRepo.SaveChanges();
                                    processedCardGuids.Add(cardGuid);
                                }
                            }
                        }
                    }

                    int successTotal = processedCardGuids.Count();
                    // Every card not moved counts as not found, whether it was missing, denied or
                    // deleted. Example: 6 cards with 4 moved gives 6, 4 and 2.
                    int notfoundTotal = targetCount - successTotal;
                    string msg = WCResources.Resource.IDS_PublicCard_ChangeCategoryResult_Msg;
                    return Json(new
                    {
                        success = true,
                        message = string.Format(msg, targetCount, successTotal, notfoundTotal),
                        data = processedCardGuids,
                    });
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency conflict from SaveChanges gets its own message; any other
                // exception becomes the undefined-error message with no details.
                return Json(new
                {
                    success = false,
                    message = WCResources.Resource.IDS_Error_OptimisticConcurrencyException
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                    message = WCResources.Resource.IDS_Error_Undefined_Msg,
                });
            }
        }

        /// <summary>
        /// CopyContact
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult CopyContactMethod(Guid targetCategoryGuid, string dataStr)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            IEnumerable<Guid> selectedCardGuids = JsonConvert.DeserializeObject<IEnumerable<Guid>>(dataStr);

            var processedCardGuids = new List<Guid>();

            if (null == selectedCardGuids)
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_JSONParseFailed_Msg);
            }

            int targetCount = selectedCardGuids.Count();
            
                // As in the move action, only work inside this try is turned into JSON failures.
                try
                {
                    using (var dbContext = new WCCDbContext())
                    {
                        CategoryRepository categoryRepo = new CategoryRepository(dbContext);
                        ContactRepository contactRepo = new ContactRepository(dbContext);
                        PermissionRepository permissionRepo = new PermissionRepository(dbContext);
                        categoryRepo.EventAddSystemLog += new CategoryRepository.PostActionHandler(HandlePostAction);
                        contactRepo.EventAddSystemLog += new ContactRepository.PostActionHandler(HandlePostAction);
                        permissionRepo.EventAddSystemLog += new PermissionRepository.PostActionHandler(HandlePostAction);

                        // Check permission for target category
                        var retVerify = permissionRepo.CheckIfAccountHasPermission(loginAccountGuid, targetCategoryGuid, WCCPermissionType.CATE_READ_WRITE);
                        // Copying needs CATE_READ_WRITE on the target, checked before the target's
                        // existence; a denial returns retCode with no message, a different shape
                        // from the other failures here.
                        if (RetCode.SUC != retVerify)
                            return Json(new
                            {
                                success = false,
                                retCode = ReturnCodeGeneral.GE_PERMISSION_DENY,
                            });

                        // A missing target returns success with an empty result.
                        if (categoryRepo.IsCategoryExist(targetCategoryGuid))
                        {
                            // Process adding contact after category existence checked
                            foreach (Guid cardGuid in selectedCardGuids)
                            {
                                // Cards for which IsContactDeleted returns SUC are skipped without
                                // error.
                                if (RetCode.SUC == contactRepo.IsContactDeleted(cardGuid))
                                    continue;

                                Guid newCardGuid = Guid.Empty;
                                // The copy gets a new guid in newCardGuid, but the response lists
                                // the source card guids that copied successfully.
                                var retAdd = contactRepo.CopyContactToCategory(cardGuid, targetCategoryGuid, loginAccountGuid, out newCardGuid);
                                if (RetCode.SUC == retAdd)
                                    processedCardGuids.Add(cardGuid);
                            }
                        }
                    }
                }
                catch (DbUpdateConcurrencyException)
                {
                    return Json(new
                    {
                        success = false,
                        message = WCResources.Resource.IDS_Error_OptimisticConcurrencyException
                    });
                }
                catch (Exception)
                {
                    return Json(new
                    {
                        success = false,
                        message = WCResources.Resource.IDS_Error_Undefined_Msg,
                    });
                }

                // Unlike move and delete, the success response carries no message and puts the
                // list under the key result.
                return Json(new
                {
                    success = true,
                    result = processedCardGuids,
                });

        }
        
        /// <summary>
        /// DeleteContacts
        /// </summary>
        /// <returns>jsonResultData</returns>
        /// <response code="200"></response>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult DeleteContactMethod(string dataStr)
        {
            Guid loginAccountGuid = GetCurrentLoginAccountGuid();
            // Same JSON array input as the other batch actions.
            IEnumerable<Guid> selectedCardGuids = JsonConvert.DeserializeObject<IEnumerable<Guid>>(dataStr);

            var processedCardGuids = new List<Guid>();
            var errorParser = new List<Guid>();

            if (null == selectedCardGuids)
            {
                throw new ArgumentException(WCResources.Resource.IDS_Error_JSONParseFailed_Msg);
            }

            int targetCount = selectedCardGuids.Count();

            try
            {
                using (var dbContext = new WCCDbContext())
                {
                    ContactRepository contactRepo = new ContactRepository(dbContext);
                    PermissionRepository permissionRepo = new PermissionRepository(dbContext);
                    contactRepo.EventAddSystemLog += new ContactRepository.PostActionHandler(HandlePostAction);
                    permissionRepo.EventAddSystemLog += new PermissionRepository.PostActionHandler(HandlePostAction);
                    // Each card is handled on its own; cards already deleted and cards without
                    // CONT_DELETE permission are skipped without error.
                    foreach (Guid cardGuid in selectedCardGuids)
                    {
                        // It's not work on customized delete
                        if ((RetCode.SUC != contactRepo.IsContactDeleted(cardGuid))
                            && permissionRepo.CheckIfAccountHasPermissionByContact(loginAccountGuid, cardGuid, WCCPermissionType.CONT_DELETE))
                        {
                            // The second argument to Delete is null here. Each deletion is saved
                            // at once, so earlier ones remain if a later card throws.
                            contactRepo.Delete(cardGuid, null);
                            contactRepo.SaveChanges();
                            processedCardGuids.Add(cardGuid);
                        }
                    }

                    // Update finished, return success count
                    int successCount = processedCardGuids.Count();
                    // failCount includes every skipped card, whatever the reason. Example: 3 cards
                    // with one already deleted gives 3, 2 and 1.
                    int failCount = targetCount - successCount;
                    string msg = WCResources.Resource.IDS_PublicCard_DeleteCardResult_Msg;
                    return Json(new
                    {
                        success = true,
                        message = string.Format(msg, targetCount, successCount, failCount),
                        data = processedCardGuids
                    });
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // Same error mapping as the move action.
                return Json(new
                {
                    success = false,
                    message = WCResources.Resource.IDS_Error_OptimisticConcurrencyException
                });
            }
            catch (Exception)
            {
                return Json(new
                {
                    success = false,
                    message = WCResources.Resource.IDS_Error_Undefined_Msg,
                });
            }
        }
        #endregion
    }
}
