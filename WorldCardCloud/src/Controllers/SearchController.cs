/*
 * Serves the search panel views and the AJAX endpoints behind them, which query the signed-in
 * account's contacts and answer with JSON. Each POST action opens its own WCCDbContext, wraps it
 * in a ContactListRepository and resolves the account guid. The keyword actions pass the keyword
 * straight to the repository. The advanced actions first unpack a JSON condition dictionary into
 * up to three query fields, an optional category guid and an optional date range, then pick a
 * repository call from isFavorite and whether a category was given. List results get permission
 * info filled in and are shaped by ContactListHelper.RetrieveData, while AdvancedSearchAny answers
 * with a single boolean.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using WCDatabase.Models;
using WCDatabase.DataModels;
using WorldCardCloud.Custom;
using System.Reflection;
using WorldCardCloud.Helpers;
using log4net;
using WCDatabase.Repository;
using WorldCardCloud.Controllers.AdvanceSearchExtension;
using WCUtilSDK.Extensions;

namespace WorldCardCloud.Controllers
{
    /// <summary>
    /// Applied at class level, so it covers every action below.
    /// </summary>
    [CustomAuthorize]
    public class SearchController : BaseController
    {
        /// <summary>
        /// One static logger per controller type, named after the declaring class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Action methods

        /// <summary>Initial page of search panel </summary>
        /// <param name="isOnlyMyCard"></param>
        /// <returns></returns>
        public ActionResult Index(string isOnlyMyCard)
        {
            // Renders the panel with no model; the searching itself happens in the POST actions.
            return PartialView();
        }

        /// <summary>Search by keywords</summary>
        /// <param name="page"></param>
        /// <param name="rows"></param>
        /// <param name="keyword"></param>
        /// <param name="sidx"></param>
        /// <param name="sord"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetByKeywords(int page, int rows, string keyword, string sidx, string sord)
        {
            // The context lives only for this request and is disposed by the using block even if a
            // call below throws.
            using (WCCDbContext dbCtx = new WCCDbContext())
            {
                ContactListRepository repo = new ContactListRepository(dbCtx);

                Guid accountGuid = GetCurrentLoginAccountGuid();

                WCContactSummaryPageInfo pageInfo = new WCContactSummaryPageInfo
                {
                    Page = page,
                    PerPage = rows
                };

                // ParseOrderInfo turns the sort column and direction into the repository's order
                // object.
                WCContactSummaryOrder order = ParseOrderInfo(sidx, sord);

                IList<WCContactSummary> contacts = repo.GetByKeywordsOfCategory(accountGuid, keyword, null, order, pageInfo);

                List<WCContactSummary> cardList = new List<WCContactSummary>();

                // The repository result may be null, in which case an empty list is used so the
                // permission fill and JSON shaping still get a list.
                if (contacts != null)
                {
                    cardList = contacts.ToList();
                }

                // The result isn't assigned, so this works on the passed list, and it must run
                // before RetrieveData for the permission info to reach the JSON.
                repo.FillContactPathPermissionInfo(accountGuid, WCCategoryPathType.Contact, cardList);

                // Receives the same pageInfo object that was given to the repository call.
                object jsonObj = ContactListHelper.RetrieveData(cardList, pageInfo);

                // Disposes the repository explicitly; the context itself is still disposed by the
                // enclosing using.
                repo.Dispose();

                return Json(jsonObj);
            }
        }

        /// <summary>Search WorldCards by keywords (Only my cards)</summary>
        /// <param name="page"></param>
        /// <param name="rows"></param>
        /// <param name="keyword"></param>
        /// <param name="sidx"></param>
        /// <param name="sord"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetByKeywordsOfMyCard(int page, int rows, string keyword, string sidx, string sord)
        {
            using (WCCDbContext dbCtx = new WCCDbContext())
            {
                log.Info("begin GetByKeywordsOfMyCard");
                ContactListRepository repo = new ContactListRepository(dbCtx);

                Guid accountGuid = GetCurrentLoginAccountGuid();

                WCContactSummaryPageInfo pageInfo = new WCContactSummaryPageInfo
                {
                    Page = page,
                    PerPage = rows
                };

                WCContactSummaryOrder order = ParseOrderInfo(sidx, sord);

                // Same flow as GetByKeywords, but through the repository's my-card query.
                IList<WCContactSummary> contacts = repo.GetByKeywordsOfMyCard(accountGuid,
                    keyword, null, order, pageInfo);

                List<WCContactSummary> cardList = new List<WCContactSummary>();

                if (contacts != null)
                {
                    cardList = contacts.ToList();
                }

                repo.FillContactPathPermissionInfo(accountGuid, WCCategoryPathType.Contact, cardList);

                object jsonObj = ContactListHelper.RetrieveData(cardList, pageInfo);

                repo.Dispose();

                return Json(jsonObj);
            }
        }

        /// <summary>Advaned search panel</summary>
        /// <returns></returns>
        public ActionResult AdvancedSearch()
        {
            return PartialView();
        }

        /// <summary>AJAX method of advanced search</summary>
        /// <param name="cond"></param>
        /// <param name="page"></param>
        /// <param name="rows"></param>
        /// <param name="sidx"></param>
        /// <param name="sord"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AdvancedSearchAction(string cond, bool isFavorite, int page, int rows, string sidx, string sord)
        {
            // Non-AJAX posts get nullObj back without touching the database.
            if (!Request.IsAjaxRequest())
            {
                return Json(nullObj);
            }

            using (WCCDbContext dbCtx = new WCCDbContext())
            {
                ContactListRepository repo = new ContactListRepository(dbCtx);
                Guid accountGuid = GetCurrentLoginAccountGuid();
                WCContactSummaryPageInfo pageInfo = new WCContactSummaryPageInfo
                {
                    Page = page,
                    PerPage = rows
                };

                WCContactSummaryOrder order = ParseOrderInfo(sidx, sord);

                WCContactQueryCondition queryCond = new WCContactQueryCondition();

                WCContactSummaryDateRange dateRange = null;

                List<WCContactQueryField> queryFields = new List<WCContactQueryField>();
                WCContactQueryField queryField = new WCContactQueryField();

                // cond must be a flat JSON object; malformed JSON makes JsonConvert throw before
                // any query runs.
                Dictionary<string, string> deserializedCond = JsonConvert.DeserializeObject<Dictionary<string, string>>(cond);

                // IsOr is true only for the text "true" in any letter case, so "True" counts and
                // "1" does not.
                queryCond.IsOr = deserializedCond.Get("IsOr").Equals("true", StringComparison.OrdinalIgnoreCase);

                IList<WCContactSummary> retList = null;

                // Reads the slots FieldValue1..3 with their matching FieldType1..3. A slot with an
                // empty value is skipped, so slots 1 and 3 can be used with 2 left blank.
                // Int32.Parse throws on a non-numeric type, and the enum cast does not check the
                // number against the enum's members.
                for (int i = 1; i <= 3; i++)
                {
                    string fieldValue = deserializedCond.Get("FieldValue" + i);
                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        string fieldType = deserializedCond.Get("FieldType" + i);

                        queryFields.Add(new WCContactQueryField
                        {
                            FieldType = (WCContactQueryFieldType)Int32.Parse(fieldType),
                            Value = fieldValue
                        });
                    }
                }

                queryCond.QueryFields = queryFields;

                string searchCateGuidStr = null;
                // Any non-empty WithCategory value turns the category filter on, and cGuid is read
                // only then. If cGuid is empty the search is not limited to a category.
                bool isWithinCategory = !string.IsNullOrEmpty(deserializedCond.Get("WithCategory"));
                if (isWithinCategory)
                {
                    searchCateGuidStr = deserializedCond.Get("cGuid");
                }

                bool isWithinRange = !string.IsNullOrEmpty(deserializedCond.Get("WithDateRange"));
                string bd = deserializedCond.Get("bd");
                string ed = deserializedCond.Get("ed");
                // A range is built only when WithDateRange is set and bd is non-empty. An empty ed
                // then falls back to DateTime.Now through ParseDateString.
                if (isWithinRange && !string.IsNullOrEmpty(bd))
                {
                    dateRange = new WCContactSummaryDateRange();

                    // Only the exact text "1" sets IsCreateTime; any other value leaves the
                    // property at its default.
                    if (deserializedCond.Get("IsCreateTime") == "1")
                    {
                        dateRange.IsCreateTime = true;
                    }

                    // Both ends pass through DayMin or DayMax and then ToUniversalTime, which
                    // treats Local and Unspecified values as server-local time.
                    dateRange.BeginDate = (ParseDateString(bd, DateTime.MinValue)).DayMin().ToUniversalTime();
                    //To avoid base on different locale TimeZone of server and user
                    dateRange.EndDate = (ParseDateString(ed, DateTime.Now)).DayMax().ToUniversalTime();
                }
    
                // With a category guid both branches make the same GetByCategoryGuid call, so
                // isFavorite changes only the call used when no category is given. new Guid throws
                // FormatException on a malformed cGuid.
                if (isFavorite)
                {
                    if (!string.IsNullOrEmpty(searchCateGuidStr))
                    {
                        retList = repo.GetByCategoryGuid(accountGuid, new Guid(searchCateGuidStr), dateRange,
                                                        queryCond, order, pageInfo, null);
                    }
                    else
                    {
                        retList = repo.GetByQueryConditionOfMyCard(accountGuid, dateRange, queryCond,
                                                        order, pageInfo);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(searchCateGuidStr))
                    {
                        retList = repo.GetByCategoryGuid(accountGuid, new Guid(searchCateGuidStr), dateRange,
                                                        queryCond, order, pageInfo, null);
                    }
                    else
                    {
                        retList = repo.GetByQueryCondition(accountGuid, dateRange, queryCond,
                                                        order, pageInfo);
                    }
                }

                List<WCContactSummary> cardList = new List<WCContactSummary>();

                // Same null guard as the keyword actions.
                if (retList != null)
                {
                    cardList = retList.ToList();
                }

                // Must run before RetrieveData, as in the keyword actions.
                repo.FillContactPathPermissionInfo(accountGuid, WCCategoryPathType.Contact, cardList);

                object jsonObj = ContactListHelper.RetrieveData(cardList, pageInfo);

                repo.Dispose();
                return Json(jsonObj);
            }
        }


        /// <summary>
        /// Parses cond exactly as AdvancedSearchAction does but takes no paging or order, and
        /// answers with one boolean from the repository instead of a page of contacts.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult AdvancedSearchAny(string cond, bool isFavorite)
        {
            // Non-AJAX posts return nullObj, not a boolean.
            if (!Request.IsAjaxRequest())
            {
                return Json(nullObj);
            }

            using (WCCDbContext dbCtx = new WCCDbContext())
            {
                ContactListRepository repo = new ContactListRepository(dbCtx);
                Guid accountGuid = GetCurrentLoginAccountGuid();
                WCContactQueryCondition queryCond = new WCContactQueryCondition();

                WCContactSummaryDateRange dateRange = null;

                List<WCContactQueryField> queryFields = new List<WCContactQueryField>();
                WCContactQueryField queryField = new WCContactQueryField();

                Dictionary<string, string> deserializedCond = JsonConvert.DeserializeObject<Dictionary<string, string>>(cond);

                queryCond.IsOr = deserializedCond.Get("IsOr").Equals("true", StringComparison.OrdinalIgnoreCase);

                bool retBool = false;

                // Same three-slot field parsing as in AdvancedSearchAction, including the
                // Int32.Parse behaviour.
                for (int i = 1; i <= 3; i++)
                {
                    string fieldValue = deserializedCond.Get("FieldValue" + i);
                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        string fieldType = deserializedCond.Get("FieldType" + i);

                        queryFields.Add(new WCContactQueryField
                        {
                            FieldType = (WCContactQueryFieldType)Int32.Parse(fieldType),
                            Value = fieldValue
                        });
                    }
                }

                queryCond.QueryFields = queryFields;

                string searchCateGuidStr = null;
                bool isWithinCategory = !string.IsNullOrEmpty(deserializedCond.Get("WithCategory"));
                if (isWithinCategory)
                {
                    searchCateGuidStr = deserializedCond.Get("cGuid");
                }

                bool isWithinRange = !string.IsNullOrEmpty(deserializedCond.Get("WithDateRange"));
                string bd = deserializedCond.Get("bd");
                string ed = deserializedCond.Get("ed");
                // Same range rules as AdvancedSearchAction.
                if (isWithinRange && !string.IsNullOrEmpty(bd))
                {
                    dateRange = new WCContactSummaryDateRange();

                    if (deserializedCond.Get("IsCreateTime") == "1")
                    {
                        dateRange.IsCreateTime = true;
                    }

                    dateRange.BeginDate = (ParseDateString(bd, DateTime.MinValue)).DayMin().ToUniversalTime();
                    //To avoid base on different locale TimeZone of server and user
                    dateRange.EndDate = (ParseDateString(ed, DateTime.UtcNow)).DayMax().ToUniversalTime();
                }

                if (isFavorite)
                {
                    // In the favorite case the given cGuid is looked up among the account's
                    // favorite categories before it is used.
                    if (!string.IsNullOrEmpty(searchCateGuidStr))
                    {

                        Guid targetFavoCateGuid;
                        // Shares dbCtx with the contact repository, so both read through the same
                        // context.
                        FavoriteCategoryV11Repository favCateRepo = new FavoriteCategoryV11Repository(dbCtx);
                        var favCateColl = favCateRepo.GetAll(accountGuid);
                        // A null collection, or no matching category below, ends the request early
                        // with false.
                        if (favCateColl == null)
                        {
                            return Json(false);
                        }
                        targetFavoCateGuid = new Guid(searchCateGuidStr);
                        // Matches cGuid against CategoryGuid, but the record's Guid is what gets
                        // passed on to GetByAnyOfMyCard. SingleOrDefault throws if more than one
                        // category matches.
                        var targetCate = favCateColl.SingleOrDefault(obj => obj.CategoryGuid.Equals(targetFavoCateGuid));
                        if (targetCate == null)
                        {
                            return Json(false);
                        }
                        retBool = repo.GetByAnyOfMyCard(accountGuid,
                                                       targetCate.Guid, dateRange, queryCond);
                    }
                    else
                    {
                        // Guid.Empty stands for "no category" in both GetByAnyOfMyCard and
                        // GetByAny.
                        retBool = repo.GetByAnyOfMyCard(accountGuid,
                                                       Guid.Empty, dateRange, queryCond);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(searchCateGuidStr))
                    {
                        // Outside the favorite case the cGuid goes straight to GetByAny with no
                        // lookup.
                        retBool = repo.GetByAny(accountGuid, new Guid(searchCateGuidStr), dateRange, queryCond);
                    }
                    else
                    {
                        retBool = repo.GetByAny(accountGuid, Guid.Empty, dateRange, queryCond);
                    }
                }

                // Reached only when neither early false return was taken; the using block still
                // disposes the context on those returns.
                repo.Dispose();
                return Json(retBool);
            }
        }
        #endregion
    }
}
