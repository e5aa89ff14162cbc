/*
 * Serves the administrator recycle bin: it lists the current account's deleted contacts with
 * optional keyword and date filters, restores them (optionally into a chosen category) and purges
 * them selectively, all at once or by age. Request payloads arrive as JSON strings and are
 * deserialized with Json.NET into view models or RequestContactInfo arrays of Guid and RowVersion.
 * The data actions open their own WCCDbContext and share it among the repositories they build.
 * Most modifying actions collect one result code per contact and call SaveChanges before answering
 * with JSON. GetByDeleted passes its filter model through ParseDateRange and shapes the rows with
 * RetrieveData into a paged grid payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WorldCardCloud.ViewModels;
using WCDatabase.DataModels;
using System.Globalization;
using WCDatabase.Models;
using WCDatabase.Repository;
using Newtonsoft.Json;
using System.Reflection;
using System.Data.Entity;
using WCUtilSDK.Extensions;
using System.Linq.Expressions;
using WorldCardCloud.Custom;
using System.Transactions;
using System.Globalization;

namespace WorldCardCloud.Controllers
{
    [CustomAuthorize(AccountRoles.Administrator)]
    public class RecycleBinController : BaseController
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection, so entries are
        /// tagged with RecycleBinController.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //
        // GET: /RecycleBin/
        public ActionResult Index()
        {
            RecycleBinViewModel model = new RecycleBinViewModel();
            // The default clean-age choice is sent as the enum's integer value in text form, which
            // matches the int that CleanOldCards binds.
            model.CleanBeforeMonths = ((int)CleanOldCardsBeforeMonths.m3).ToString();
            return View(model);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult SetKeepDuration(string duration)
        {
            // duration is a JSON object, and the indexer throws KeyNotFoundException if it has no
            // RecycleBinKeepDuration entry; the value is logged and echoed back as JSON.
            Dictionary<string, string> durationDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(duration);
            log.Info("SetKeepDuration" + durationDic["RecycleBinKeepDuration"]);

            return Json(durationDic["RecycleBinKeepDuration"]);
        }

        /// <summary>
        /// Chooses between two modes using recycleBinDateType: "0" selects a preset range from the
        /// DateType enum value, and any other value uses the explicit bd/ed strings. A null return
        /// means no date filter.
        /// </summary>
        private WCContactSummaryDateRange ParseDateRange(RecycleBinViewModel queryModel)
        {
            var dType = queryModel.recycleBinDateType;
            if (dType == "0")
            {
                var beginEnum = queryModel.DateType;
                // DateType must hold the enum's integer as text; int.Parse throws FormatException
                // on anything else.
                var qdr = (QueryDateRange)int.Parse(beginEnum);
                var beginDt = DateTime.MinValue;
                // Every preset shares the same end bound, built from the current UTC time with
                // DayMax.
                var endDt = DateTime.UtcNow.DayMax();
                switch (qdr)
                {
                    case QueryDateRange.Today:
                        beginDt = DateTime.UtcNow.DayMin();
                        break;
                    case QueryDateRange.PastWeek:
                        var tn = DateTime.UtcNow;
                        // PastWeek steps back seven days from the current UTC time before applying
                        // DayMin, so a request late in the day still covers seven whole earlier
                        // days plus today.
                        beginDt = tn.AddDays(-7).DayMin();
                        break;
                    case QueryDateRange.PastMonth:
                        var tn1 = DateTime.UtcNow;
                        beginDt = tn1.AddMonths(-1).DayMin();
                        break;
                    // Any other preset, including All, leaves beginDt at DateTime.MinValue.
                    default:
                        break;
                }

                // All builds no range, so it falls through to the null return just below.
                if (qdr != QueryDateRange.All)
                {
                    return new WCContactSummaryDateRange() { BeginDate = beginDt, EndDate = endDt };
                }
            }

            // In preset mode the explicit bd/ed fields are never read, even when they are filled
            // in.
            if (dType == "0")
                return null;

            var bd = queryModel.bd;
            var ed = queryModel.ed;
            // Explicit mode needs a begin date; an empty bd gives no filter even if ed is set.
            if (!string.IsNullOrEmpty(bd))
            {
                // Explicit dates are parsed as local times and converted with ToUniversalTime, so
                // they compare on the same UTC basis as the preset ranges.
                var beginDt = ParseDateString(bd, DateTime.MinValue).DayMin();
                var beginUtc = beginDt.ToUniversalTime();

                // Unlike bd, ed is not checked for emptiness here; it is passed to ParseDateString
                // together with the local DateTime.Now before the conversion to UTC.
                var endUtc = ParseDateString(ed, DateTime.Now).DayMax().ToUniversalTime();
                return new WCContactSummaryDateRange() { BeginDate = beginUtc, EndDate = endUtc };
            }
            return null;
        }

        //
        // POST: /RecycleBin/GetByDeleted
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetByDeleted(string cond, int page, int rows, string kw, string sidx, string sord)
        {
            // Returns one page of the current account's deleted contacts, optionally filtered by
            // the keywords and dates carried in cond, a JSON RecycleBinViewModel.
            using (WCCDbContext dbCtx = new WCCDbContext())
            { 
                log.Info("begin GetByDeleted");
                var contactRepo = new ContactListRepository(dbCtx);

                var account_guid = GetCurrentLoginAccountGuid();
                var pageInfo = new WCContactSummaryPageInfo
                {
                    Page = page,
                    PerPage = rows,
                };
                // Converts the grid's sort column and direction into the order object that the
                // repository takes.
                var order = ParseOrderInfo(sidx, sord);

                // Without cond, keywords and dateRange stay null and the listing is unfiltered.
                string keywords = null;
                var qCondCollection = new WCContactQueryCondition();

                #region 日期搜索
                WCContactSummaryDateRange dateRange = null;
                var qFieldCollection = new List<WCContactQueryField>();
                var qField = new WCContactQueryField();
                RecycleBinViewModel queryModel = null;
                if (cond != null)
                {
                    queryModel = JsonConvert.DeserializeObject<RecycleBinViewModel>(cond);

                    keywords = queryModel.Keywords;

                    dateRange = ParseDateRange(queryModel);
                }
                #endregion

                // RetrieveData reads pageInfo.Total, which is not set here, so the total count
                // comes from whatever GetByDeleted leaves in pageInfo.
                var data = contactRepo.GetByDeleted(account_guid, keywords, dateRange, null, order, pageInfo);
                var jsonData = RetrieveData(data, pageInfo);

                log.Info("end GetByDeleted");
                // The repository is disposed explicitly, and then the using block disposes dbCtx.
                contactRepo.Dispose();
                return Json(jsonData);
            }
        }

        /// <summary>
        /// Shapes contact summaries into the totalpages/currpage/totalrecords/data layout that the
        /// grid reads.
        /// </summary>
        public static object RetrieveData(IList<WCContactSummary> data, WCContactSummaryPageInfo pInfo)
        {
            // A missing list or missing page info yields an empty JSON object rather than an
            // error.
            if (data == null || pInfo == null)
            {
                return new { };
            }
            int total = pInfo.Total;
            // The float division allows the page count to round up: 45 records at 20 per page
            // gives 2.25, and the ceiling is 3 pages.
            var totalPage = (int)Math.Ceiling((float)total / (float)pInfo.PerPage);
            return new
            {
                totalpages = totalPage,
                currpage = pInfo.Page,
                totalrecords = total,
                data = from c in data
                       select new
                       {
                           // Each row is keyed by Guid, and its cell array is positional, so
                           // reordering it changes which grid column each value lands in;
                           // RowVersion comes first so the client can send it back with Restore
                           // and Remove requests.
                           c.Guid,
                           cell = new object[] {
                               c.RowVersion,
                               c.ModifiedTimeUTC.ToLocalTime().ToString(CultureInfo.CurrentUICulture),
                               c.Category,
                               c.Favorite,
                               c.HasImages,
                               c.Name,
                               c.Company,
                               c.Phone,
                               c.Email,
                               c.Department,
                               c.Job,
                               c.Address,
                               c.Fax,
                               c.CellPhone,
                               c.Url,
                           }
                       }
            };
        }

        //
        // POST: /RecycleBin/RestoreContact
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Restore(string contacts)
        {
            // Restores each requested contact only if it still belongs to a live category, and
            // reports a return code for each one.
            var account_guid = GetCurrentLoginAccountGuid();
            
            if (contacts != null)
            {
                using (WCCDbContext dbCtx = new WCCDbContext())
                {
                    var accountRepo = new AccountRepository(dbCtx);
                    // A non-admin account gets nullObj back, and nothing is changed.
                    if (!accountRepo.IsAdmin(account_guid))
                    {
                        return Json(nullObj);
                    }

                    var contactRepo = new ContactRepository(dbCtx);
                    var contactInfoViewModels = new List<ContactProcessRetInfoViewModel>();
                    
                    var reqContactInfoViewModels = JsonConvert.DeserializeObject<RequestContactInfo[]>(contacts);
                    foreach (var contInfo in reqContactInfoViewModels)
                    {
                        ContactProcessRetInfoViewModel contactInfoViewmodel = new ContactProcessRetInfoViewModel();
                        contactInfoViewmodel.guid = contInfo.Guid;
                        // A contact whose category links all point to deleted categories stays in
                        // the bin and is reported as CONTACT_BELONGS_TO_NO_ONE; RestoreTo is the
                        // path that gives such contacts a category.
                        if (dbCtx.Set<ContactCategoryMap>().Any(q => q.ContactGuid == contInfo.Guid && q.Category.IsDeleted == false))
                        {
                            // The client's RowVersion is passed along with the Guid, and the
                            // repository's return code is recorded as the result.
                            contactInfoViewmodel.retCode = contactRepo.Restore(contInfo.Guid, contInfo.RowVersion);
                        }
                        else
                        {
                            contactInfoViewmodel.retCode = RetCode.CONTACT_BELONGS_TO_NO_ONE;
                        }
                        contactInfoViewModels.Add(contactInfoViewmodel);
                    }
                    // A single SaveChanges after the loop commits all the restores together.
                    contactRepo.SaveChanges();
                    contactRepo.Dispose();
                    return Json(contactInfoViewModels);
                }
            }
            else
            {
                return Json(nullObj);
            }
        }

        //
        // POST: /RecycleBin/RestoreTo
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult RestoreTo(string cGuidDest, string contacts)
        {
            var account_guid = GetCurrentLoginAccountGuid();
            RequestContactInfo[] reqContactInfoViewModels = null;
            if (contacts != null)
            {
                using (WCCDbContext dbCtx = new WCCDbContext())
                {
                    var accountRepo = new AccountRepository(dbCtx);
                    if (!accountRepo.IsAdmin(account_guid))
                    {
                        return Json(nullObj);
                    }

                    var contactRepo = new ContactRepository(dbCtx);
                    var cateRepo = new CategoryRepository(dbCtx);
                    // HandlePostAction is subscribed to the repository's EventAddSystemLog before
                    // any Restore call, so events raised during the restores below reach it.
                    contactRepo.EventAddSystemLog += HandlePostAction;
                    var contactInfoViewModels = new List<ContactProcessRetInfoViewModel>();
                    
                    reqContactInfoViewModels = JsonConvert.DeserializeObject<RequestContactInfo[]>(contacts);
                    foreach (var reqContactInfoViewmodel in reqContactInfoViewModels)
                    {
                        var contactInfoViewmodel = new ContactProcessRetInfoViewModel();
                        contactInfoViewmodel.guid = reqContactInfoViewmodel.Guid;
                        // There is no live-category check here, because the contact is added to
                        // cGuidDest right after.
                        contactInfoViewmodel.retCode = contactRepo.Restore(reqContactInfoViewmodel.Guid, reqContactInfoViewmodel.RowVersion);
                        contactInfoViewModels.Add(contactInfoViewmodel);

                        // cGuidDest is parsed with new Guid on every iteration; a malformed value
                        // throws FormatException before either SaveChanges runs.
                        cateRepo.AddContactToCategory(cateRepo.GetByGuid(new Guid(cGuidDest)), reqContactInfoViewmodel.Guid);
                    }
                    contactRepo.SaveChanges();
                    cateRepo.SaveChanges();
                    contactRepo.Dispose();
                    cateRepo.Dispose();
                    return Json(contactInfoViewModels);
                }
            }
            else
            {
                return Json(nullObj);
            }
        }
        /// <summary>
        /// Returns the RestoreToDlg partial view without a model.
        /// </summary>
        public ActionResult RestoreToDlg()
        {
            return PartialView("RestoreToDlg");
        }
        //
        // POST: /RecycleBin/Remove
        [HttpPost]
        [ValidateAntiForgeryToken]        
        public ActionResult Remove(string contacts)
        {
            var account_guid = GetCurrentLoginAccountGuid();
            if (contacts != null)
            {
                RequestContactInfo[] reqContactInfoViewModels = null;
                List<ContactProcessRetInfoViewModel> contactInfoViewModels = new List<ContactProcessRetInfoViewModel>();
                using (WCCDbContext dbCtx = new WCCDbContext())
                {
                    var contactRepo = new ContactRepository(dbCtx);
                    var contactListRepo = new ContactListRepository(dbCtx);
                    // Collects the Guids of every deleted contact for this account, with no
                    // filters and no paging, so only contacts actually in the bin can be purged.
                    var deletedGuids = contactListRepo.GetByDeleted(account_guid, null, null, null, null, null)
                        .Select(c => c.Guid)
                        .ToList();
                    reqContactInfoViewModels = JsonConvert.DeserializeObject<RequestContactInfo[]>(contacts);
                    foreach (var reqContactInfoViewmodel in reqContactInfoViewModels)
                    {
                        if (!deletedGuids.Contains(reqContactInfoViewmodel.Guid))
                        {
                            // Requested contacts that are not in the bin are skipped and get no
                            // entry in the result list.
                            continue;
                        }
                        ContactProcessRetInfoViewModel contactInfoViewmodel = new ContactProcessRetInfoViewModel();
                        contactInfoViewmodel.guid = reqContactInfoViewmodel.Guid;
                        // Permanent deletion is passed the client's RowVersion with the Guid, and
                        // its return code is recorded per contact.
                        contactInfoViewmodel.retCode = contactRepo.CompleteDeleteContact(reqContactInfoViewmodel.Guid, reqContactInfoViewmodel.RowVersion);
                        contactInfoViewModels.Add(contactInfoViewmodel);
                    }
                    contactRepo.SaveChanges();
                    contactRepo.Dispose();
                    return Json(contactInfoViewModels);
                }
            }
            else
            {
                return Json(nullObj);
            }
        }

        //
        // POST: /RecycleBin/EmptyContact
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult Empty()
        {
            var account_guid = GetCurrentLoginAccountGuid();
            
            List<ContactProcessRetInfoViewModel> contactInfoViewModels = new List<ContactProcessRetInfoViewModel>();
            using (WCCDbContext dbCtx = new WCCDbContext())
            {
                var contactListRepo = new ContactListRepository(dbCtx);
                var contactRepo = new ContactRepository(dbCtx);
                // Fetches the account's whole bin unfiltered, so each contact is purged with the
                // RowVersion that was just read rather than one supplied by the client.
                IList<WCContactSummary> contList = contactListRepo.GetByDeleted(account_guid, null, null, null, null, null);

                foreach (WCContactSummary cont in contList)
                {
                    ContactProcessRetInfoViewModel contactInfoViewmodel = new ContactProcessRetInfoViewModel();
                    contactInfoViewmodel.guid = cont.Guid;
                    contactInfoViewmodel.retCode = contactRepo.CompleteDeleteContact(cont.Guid, cont.RowVersion);
                    contactInfoViewModels.Add(contactInfoViewmodel);
                }
                // All purges are committed by one SaveChanges after the loop.
                contactRepo.SaveChanges();
                contactRepo.Dispose();
                return Json(contactInfoViewModels);
            }
        }

        //
        // POST: /RecycleBin/CleanOldCards
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult CleanOldCards(int CleanBeforeMonths)
        {
            var account_guid = GetCurrentLoginAccountGuid();
            
            using (WCCDbContext dbCtx = new WCCDbContext())
            {
                var retModel = new clsReturnParas();
                retModel.errCode = RetCode.SUCCESS;
 
                var contactListRepo = new ContactListRepository(dbCtx);
                var contactRepo = new ContactRepository(dbCtx);

                // The cutoff is CleanBeforeMonths calendar months before the current UTC time, so
                // a value of 3 removes bin entries older than three months.
                var dateRange = new WCContactSummaryDateRange
                {
                    EndDate = DateTime.UtcNow.AddMonths(-1 * CleanBeforeMonths),
                    IsCreateTime = false
                };
                // A BeginDate of DateTime.MinValue leaves the range open at the older end.
                dateRange.BeginDate = DateTime.MinValue;
                IList<Guid> contList = contactListRepo.GetGuidByDeleted(dateRange);
                // An empty result is reported as NO_OLD_DELETED_CONTACTS instead of SUCCESS.
                if (contList.Count == 0)
                {

                    retModel.errCode = RetCode.NO_OLD_DELETED_CONTACTS;
                    return Json(retModel);
                }
                foreach (Guid g in contList)
                {
                    // No RowVersion is passed here, and the per-contact return codes are not
                    // collected, so retModel stays SUCCESS.
                    contactRepo.CompleteDeleteContact(g, null);
                    // SaveChanges runs once per contact here, unlike the single save after the
                    // loop in Remove and Empty.
                    contactRepo.SaveChanges();
                }

                contactRepo.Dispose();
                return Json(retModel);
            }
        }
    }

}
