/*
 * Supplies the My Card page with a favorite category tree and paged contact lists, all returned as
 * JSON, and each data action requires an anti-forgery token. GetFavoriteCategories wraps the
 * category tree in a single synthetic All Category root, which carries the user's permission on
 * their own root category. The two contact actions turn the grid parameters rows, page, search,
 * sidx and sord into paging, order and query objects. They then query the repository and shape the
 * page with ContactListHelper.RetrieveData.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCResources;
using WorldCardCloud.Custom;
using WorldCardCloud.Helpers;
using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Controllers
{
    [CustomAuthorize]
    public class MyCardController : BaseController
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Home
        [HttpPost]
        public ActionResult Index()
        {
            return PartialView();
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetFavoriteCategories()
        {
            // If this returns null, the response is an empty JSON array, because the All node is
            // added only when the tree is non-null.
            List<CategoryNodeViewModel> categoryList = FAV_DNT_GetTreeUnderSpecifiedFavCate(null);

            List<CategoryNodeViewModel> resultCategoryList = new List<CategoryNodeViewModel>();

            Guid currentLoginAccountGuid = GetCurrentLoginAccountGuid();
            Account tmpAccount = null;
            WCCPermissionType tmpAccountRootPerm = WCCPermissionType.NONE;
            Guid tmpMyRootGuid = Guid.Empty;


            //Get MyRootCategory From Account; Get Account's permission on it.
            using (WCCDbContext dbcontext = new WCCDbContext())
            {
                using (AccountRepository accountRepo = new AccountRepository(dbcontext))
                {
                    tmpAccount = accountRepo.GetAccountByGuid(currentLoginAccountGuid);
                }

                if (tmpAccount == null)
                {
                    // An unknown login account stops the request here rather than producing a tree
                    // without permissions.
                    throw new NullReferenceException();
                }

                // Accounts without a MyRootCategoryGuid fall back to Guid.Empty, and that value is
                // still used for the permission lookup below.
                tmpMyRootGuid = (tmpAccount.MyRootCategoryGuid.HasValue) ? (Guid)tmpAccount.MyRootCategoryGuid : Guid.Empty;


                using(PermissionRepository permRepo = new PermissionRepository(dbcontext))
                {
                    // Both repositories share one context, which stays open until the outer using
                    // block ends.
                    tmpAccountRootPerm = permRepo.GetAccountPermission(tmpAccount.Guid, tmpMyRootGuid);
                }
                        
            }


            if (categoryList != null)
            {

                // The only node returned is the synthetic All Category root: its key is the empty
                // Guid string, it starts expanded and not active, and the real tree hangs below it
                // as children.
                resultCategoryList.Add(new CategoryNodeViewModel
                {
                    key = Guid.Empty.ToString(), //返回AllCategory的GUid
                    title = Resource.IDS_MyCard_AllCategory,
                    activate = false,
                    expand = true,
                    permission =  (Int64)tmpAccountRootPerm,
                    MyRootGuid = tmpMyRootGuid.ToString(),
                    isAllNode = true,
                    isMyRootExist = (tmpAccount.MyRootCategoryGuid.HasValue) ? true : false,
                    children = categoryList,

                });
            }

            JsonResult result = Json(resultCategoryList);
            // The nested children make a deep object graph, so the serializer's default limit of
            // 100 levels is raised to let deep trees still serialize.
            result.RecursionLimit = 2048;
            return result;
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        /*
         * paramaters:
         * rows:    最大返回result数目
         * page:    第几页
         * search:  查询条件
         * sidx:    第几个键值
         * sord:    升序 or 降序
         * */
        public JsonResult GetAllFavoriteContacts(int rows, int page, string search, string sidx, string sord)
        {
            Guid currentLoginAccountGuid = GetCurrentLoginAccountGuid();
            
            using (WCCDbContext dbContext = new WCCDbContext())
            using (ContactListRepository contactListRepo = new ContactListRepository((dbContext)))
            {
                WCContactSummaryPageInfo pageInfo = new WCContactSummaryPageInfo()
                {
                    Page = page,
                    PerPage = rows
                };
                // sidx and sord are combined into one order object, and search becomes a query
                // condition, before the repository call.
                WCContactSummaryOrder orderInfo = ParseOrderInfo(sidx, sord);
                WCContactQueryCondition queryCondition = ParseQueryCondition(search);

                IList<WCContactSummary> tmpContactSummaryList = contactListRepo.GetAllFavorite(currentLoginAccountGuid, null, queryCondition, orderInfo, pageInfo);

                List<WCContactSummary> contactSummaryList = new List<WCContactSummary>();
                // A null repository result becomes an empty list, so the path fill below always
                // receives a list.
                if (tmpContactSummaryList != null)
                {
                    contactSummaryList = tmpContactSummaryList.ToList();
                }
                //所有名片的路径都需要填入
                contactListRepo.FillContactPathPermissionInfo(currentLoginAccountGuid, WCCategoryPathType.READ_PATH, contactSummaryList);

                var retData = ContactListHelper.RetrieveData(tmpContactSummaryList, pageInfo);

                return Json(retData);
            }
        }


        [ValidateAntiForgeryToken]
        [HttpPost]
        /*
         * paramaters:
         * cGuid:   当前(父名片夹)目录guid
         * rows:    最大返回result数目
         * page:    第几页
         * search:  查询条件
         * sidx:    第几个键值
         * sord:    升序 or 降序
         * */
        public JsonResult GetFavoriteContacts(string cGuid, int rows, int page, string search, string sidx, string sord)
        {
            Guid currentLoginAccountGuid = GetCurrentLoginAccountGuid(); 

            Guid categoryGuid;
            // A cGuid that is not a valid Guid ends the request with the category-not-found
            // message instead of running a query.
            if (!Guid.TryParse(cGuid, out categoryGuid))
            {
                throw new ArgumentException(Resource.IDS_Error_CategoryNotFound_Msg);
            }

            List<WCContactSummary> contactSummaryList;
            WCContactSummaryPageInfo pageInfo;

            //获取当前页的数据
            GetContactSummaryList(currentLoginAccountGuid, categoryGuid, WCCategoryPathType.READ_PATH, rows, page, search, sidx, sord, out contactSummaryList, out pageInfo);

            var retData = ContactListHelper.RetrieveData(contactSummaryList, pageInfo);
            return Json(retData);
        }
        #endregion
    }
}
