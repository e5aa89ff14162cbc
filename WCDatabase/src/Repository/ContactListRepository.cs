/*
 * Queries an account's business-card contacts and turns them into WCContactSummary lists, guid
 * lists, yes/no answers, or change lists for syncing. Private filter methods each take an
 * IQueryable<Contact> and return a narrower one: by non-deleted state, by categories the account
 * may read (CardRead), by category, date range, keywords, structured query fields and phonetic
 * index keys. Public methods chain these filters and pass the query to GetContactMetaDataTemp or
 * MakeWCContactSummaryList, which apply the remaining conditions, ordering and paging. Nothing
 * runs against the database until a result is enumerated. The helper repositories built here all
 * share this repository's DbContext. SaveChanges is wrapped in a ReadCommitted transaction scope.
 */
using log4net;
using LinqKit;
using LinqKit.Core;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Transactions;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;

namespace WCDatabase.Repository
{
    public partial class ContactListRepository : Repository<Contact>
    {
        /// <summary>
        /// Cached permission repository. It is created on the first read of PermRepo and then
        /// reused for the life of this instance, on the same DbContext.
        /// </summary>
        private PermissionRepository _perm;
        /// <summary>
        /// Lazy accessor. The first call builds a PermissionRepository over this repository's
        /// Context, and later calls return that same object. The null test runs under thisLock, so
        /// two threads entering together cannot each build their own.
        /// </summary>
        private PermissionRepository PermRepo
        {
            get
            {
                lock (thisLock)
                {
                    if (_perm == null)
                    {
                        _perm = new PermissionRepository(Context);
                    }
                    return _perm;
                }
            }
        }
        /// <summary>
        /// Guards PermRepo initialisation. The lock is per instance, so each ContactListRepository
        /// gets its own permission repository.
        /// </summary>
        private readonly object thisLock = new Object();

        /// <summary>
        /// Logger named after the type that declares the running method, which is
        /// ContactListRepository.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #region Private Methods

        /// <summary>
        /// The context handed to the base class backs every query here and every helper repository
        /// created in this class.
        /// </summary>
        public ContactListRepository(DbContext context) : base(context)
        {
        }

        /// <summary>
        /// Contacts whose IsDelete flag is false. This is the starting set for every readable query
        /// and stays an IQueryable, so callers keep adding filters before anything executes.
        /// </summary>
        private IQueryable<Contact> GetAllAvailable()
        {
            var items = Set.Where(c => c.IsDelete == false);
            return items;
        }

        /// <summary>
        /// Asks the permission repository for the account's CardRead categories and materialises
        /// their guids into a list. FilterReadable needs a list so that Contains becomes an IN list
        /// in SQL. Each call costs a database round trip.
        /// </summary>
        private IList<Guid> GetAllReadableCategories(Guid accountGuid)
        {
            var db = this.Context;
            var selReadable = PermRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardRead);
            var readableCate = selReadable.Select(s => s.Guid);
            return readableCate.ToList();
        }

        /// <summary>
        /// Checks CardRead on a single category. It is true only when the permission repository
        /// answers RetCode.True; any other return code counts as not readable.
        /// </summary>
        private bool IsCategoryReadable(Guid accountGuid, Guid categoryGuid)
        {
            var db = this.Context;
            var checkResult = PermRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.CardRead);
            return checkResult == RetCode.True;
        }

        /// <summary>
        /// Non-deleted contacts, narrowed to the categories the account can read.
        /// </summary>
        private IQueryable<Contact> GetAllReadable(Guid accountGuid)
        {
            var readable = FilterReadable(this.GetAllAvailable(), accountGuid);
            return readable;
        }

        /// <summary>
        /// Joins contacts to ContactCategoryMap and keeps the pairs whose category is in the
        /// readable list. The join gives one row per matching map row. If the account can read no
        /// category, the list is empty and the query returns no contacts.
        /// </summary>
        private IQueryable<Contact> FilterReadable(IQueryable<Contact> original, Guid accountGuid)
        {
            DbContext db = this.Context;
            var readableCateGuid = GetAllReadableCategories(accountGuid);

            return original.Join(db.Set<ContactCategoryMap>(), c => c.Guid, map => map.ContactGuid, (c, map) => new { c, map })
                .Where(pair => readableCateGuid.Contains(pair.map.CategoryGuid))
                .Select(pair => pair.c);
        }

        [Obsolete("移掉舊的Favorite相關的程式碼")]
        private IQueryable<Contact> FilterUnfiledFavorite(Guid accountGuid)
        {
            throw new Exception("移掉舊的Favorite相關程式碼");
        }

        /// <summary>
        /// Guid.Empty means no category filter, and the input query is returned unchanged.
        /// Otherwise the same map join used by FilterReadable is limited to this one category.
        /// </summary>
        private IQueryable<Contact> FilterCategory(IQueryable<Contact> original, Guid categoryGuid)
        {
            if (categoryGuid.Equals(Guid.Empty))
            {
                return original;
            }

            DbContext db = Context;
            return original.Join(db.Set<ContactCategoryMap>(), c => c.Guid, map => map.ContactGuid, (c, map) => new { c, map })
                .Where(pair => pair.map.CategoryGuid.Equals(categoryGuid))
                .Select(pair => pair.c);
        }

        /// <summary>
        /// Pairs a contact with its query-aid search row, so that a single LinqKit predicate
        /// parameter can reach both.
        /// </summary>
        private class ContactAidQueryTemp
        {
            public Contact c { get; set; }
            public Models.ContactAidQuery aq { get; set; }
        }

        /// <summary>
        /// Joins two expression predicates with AND when isOr is false and with OR otherwise. It
        /// uses LinqKit's PredicateBuilder, so the result stays an expression tree EF can
        /// translate.
        /// </summary>
        private static Expression<Func<ContactAidQueryTemp, bool>> mergeCondition(bool isOr, Expression<Func<ContactAidQueryTemp, bool>> predicate, Expression<Func<ContactAidQueryTemp, bool>> condition)
        {
            if (!isOr)
            {
                // And
                return predicate.And(condition);
            }
            return predicate.Or(condition);
        }

        /// <summary>
        /// Applies a structured query. MergeQueryCondition turns each field into a predicate. With
        /// IsOr, the per-field results are unioned; otherwise chained Where calls require every
        /// field. Example: fields Name "ann" and Company "acme" return contacts matching either one
        /// when IsOr is true, and only those matching both when it is false. Null conditions, a
        /// null or empty field list, or fields that all yield no predicate leave the input
        /// unchanged.
        /// </summary>
        private IQueryable<Contact> FilterQueryCondition(IQueryable<Contact> original, Guid accountGuid, WCContactQueryCondition queryConditions)
        {
            if (queryConditions == null || queryConditions.QueryFields == null || !queryConditions.QueryFields.Any())
                return original;

            var isOr = queryConditions.IsOr;

            var db = Context;

            // AsExpandable lets LinqKit inline the And/Or-combined sub-expressions before EF
            // translates the query. Without it, the Invoke calls inside those predicates would
            // reach the EF provider as they are.
            var queryable = original.Select(c =>
                new ContactAidQueryTemp()
                {
                    c = c,
                    aq = c.ContactQueryAid
                }
                ).AsExpandable();

            // Stays null until the first field produces a predicate. That first predicate seeds
            // the query in both AND and OR modes.
            IQueryable<ContactAidQueryTemp> queryableBy = null;

            foreach (var item in queryConditions.QueryFields)
            {
                var condition = MergeQueryCondition(item);
                if (condition != null)
                {
                    if (isOr)
                    {
                        if (queryableBy == null)
                        {
                            queryableBy = queryable.Where(condition);
                        }
                        else
                        {
                            // Each further OR field adds a UNION branch over the same projected
                            // source. As a set operation, Union drops rows repeated across
                            // branches.
                            queryableBy = queryableBy.Union(queryable.Where(condition));
                        }
                    }
                    else
                    {
                        if (queryableBy == null)
                        {
                            queryableBy = queryable.Where(condition);
                        }
                        else
                        {
                            queryableBy = queryableBy.Where(condition);
                        }
                    }
                }
            }

            // No field produced a predicate, so the input query is returned rather than an empty
            // one.
            if (queryableBy == null)
                return original;

            return queryableBy.Select(s => s.c);
        }

        /// <summary>
        /// Builds the predicate for one field. The value is split on single spaces, and each word
        /// is ANDed in (isOr is never set to true here) as a Contains test on the chosen column,
        /// which EF translates to a LIKE substring match. Example: Name "john smith" becomes Name
        /// contains "john" AND Name contains "smith". A null or empty value returns null, and
        /// FilterQueryCondition then skips the field.
        /// </summary>
        private static Expression<Func<ContactAidQueryTemp, bool>> MergeQueryCondition(WCContactQueryField condition)
        {
            if (String.IsNullOrEmpty(condition.Value))
            {
                return null;
            }

            var words = condition.Value.Split(" ".ToCharArray());

            // Starting from True means the first AND leaves just that word's test.
            var predicate = PredicateBuilder.True<ContactAidQueryTemp>();
            var isOr = false;

            foreach (var word in words)
            {
                // Field types without a case reach default and continue, which adds nothing for
                // that word. If every word is skipped, the predicate stays True and matches every
                // row.
                switch (condition.FieldType)
                {
                    case WCContactQueryFieldType.AllFields:
                        // AllFields: a word matches when any searchable column of the query-aid
                        // row contains it.
                        predicate = mergeCondition(isOr, predicate,
                            c => c.aq.Name.Contains(word) ||
                                 c.aq.Company.Contains(word) ||
                                 c.aq.Phone.Contains(word) ||
                                 c.aq.Address.Contains(word) |
                                 c.aq.Email.Contains(word) ||
                                 c.aq.Url.Contains(word) ||
                                 c.aq.InstantMessage.Contains(word) ||
                                 c.aq.CustomField.Contains(word) ||
                                 c.aq.Note.Contains(word) ||
                                 c.aq.Event.Contains(word));
                        break;

                    case WCContactQueryFieldType.Name:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Name.Contains(word));
                        break;

                    case WCContactQueryFieldType.Company:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Company.Contains(word));
                        break;

                    case WCContactQueryFieldType.Phone:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Phone.Contains(word));
                        break;

                    case WCContactQueryFieldType.Address:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Address.Contains(word));
                        break;

                    case WCContactQueryFieldType.Email:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Email.Contains(word));
                        break;

                    case WCContactQueryFieldType.Url:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Url.Contains(word));
                        break;

                    case WCContactQueryFieldType.IM:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.InstantMessage.Contains(word));
                        break;

                    case WCContactQueryFieldType.CustomField:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.CustomField.Contains(word));
                        break;

                    case WCContactQueryFieldType.PublicNote:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Note.Contains(word));
                        break;

                    case WCContactQueryFieldType.Event:
                        predicate = mergeCondition(isOr, predicate, c => c.aq.Event.Contains(word));
                        break;

                    default:
                        continue;
                }
            }
            return predicate;
        }

        /// <summary>
        /// A null range means no date filter. IsCreateTime selects CreatedTimeUTC; otherwise
        /// ModifiedTimeUTC is used. Both ends of the range are inclusive.
        /// </summary>
        private IQueryable<Contact> FilterDateTime(IQueryable<Contact> original, WCContactSummaryDateRange dateRange)
        {
            if (dateRange == null)
            {
                return original;
            }

            if (dateRange.IsCreateTime)
            {
                return original.Where(d => d.CreatedTimeUTC >= dateRange.BeginDate && d.CreatedTimeUTC <= dateRange.EndDate);
            }

            return original.Where(d => d.ModifiedTimeUTC >= dateRange.BeginDate && d.ModifiedTimeUTC <= dateRange.EndDate);
        }

        /// <summary>
        /// Filters by a phonetic or alphabetic index key. A null info object or an empty Index
        /// returns the input unchanged. KeyType picks which ContactIndexing column must equal Index
        /// exactly; English and any unlisted key type both use the English column.
        /// </summary>
        private IQueryable<Contact> FilterIndex(IQueryable<Contact> queryable, WCContactIndexInfo index)
        {
            if (index == null || string.IsNullOrEmpty(index.Index))
            {
                return queryable;
            }

            string key = index.Index;
            Expression<Func<ContactIndexing, bool>> predicate = null;
            switch (index.KeyType)
            {
                case ContactIndexKeyType.Japanese:
                    predicate = obj => obj.Japanese.Equals(key);
                    break;
                case ContactIndexKeyType.Korea:
                    predicate = obj => obj.Korea.Equals(key);
                    break;
                case ContactIndexKeyType.Pinyin:
                    predicate = obj => obj.Pinyin.Equals(key);
                    break;
                case ContactIndexKeyType.Stroke:
                    predicate = obj => obj.Stroke.Equals(key);
                    break;
                case ContactIndexKeyType.Zhuyin:
                    predicate = obj => obj.Zhuyin.Equals(key);
                    break;
                case ContactIndexKeyType.English:
                default:
                    predicate = obj => obj.English.Equals(key);
                    break;
            }

            var db = Context;
            // Flattens each contact's ContactIndexingSet, keeps entries of the requested
            // IndexType, applies the column predicate, and maps back to the owning Contact. A
            // contact with several matching index rows appears once per matching row.
            return queryable.SelectMany(cnt => cnt.ContactIndexingSet, (cnt, idx) => new { cnt, idx })
                .Where(pair => pair.idx.IndexType == index.IndexType)
                .Select(pair => pair.idx)
                .Where(predicate)
                .Select(obj => obj.Contact);
        }

        /// <summary>
        /// Keyword search. Null keywords skip the filter. Otherwise contacts are inner-joined to
        /// ContactAidQuery rows on the shared Guid, and every non-empty space-separated keyword
        /// must appear in at least one searchable column. Example: "acme taipei" matches a contact
        /// whose Company contains acme and whose Address contains taipei. An empty string splits
        /// into one empty word, which is skipped, so the predicate stays True. Contacts with no
        /// ContactAidQuery row drop out of the inner join.
        /// </summary>
        private IQueryable<Contact> FilterKeyword(IQueryable<Contact> queryable, string keywords)
        {
            if (keywords == null)
                return queryable;

            var db = Context;
            var queryableBy = queryable.Join(
                db.Set<ContactAidQuery>(),
                c => c.Guid,
                aid => aid.Guid,
                (c, aid) => new ContactAidQueryTemp
                {
                    c = c,
                    aq = aid
                });

            var predicate = PredicateBuilder.True<ContactAidQueryTemp>();
            var words = keywords.Split(' ');
            // Split(' ') yields empty entries for leading, trailing or repeated spaces. The length
            // test skips them, so they add no Contains("") term.
            words.ForEach((keyword) =>
            {
                if (keyword != null && keyword.Length > 0)
                {
                    predicate = predicate.And(c =>
                                                c.aq.Name.Contains(keyword) ||
                                                c.aq.Company.Contains(keyword) ||
                                                c.aq.Address.Contains(keyword) ||
                                                c.aq.Email.Contains(keyword) ||
                                                c.aq.Phone.Contains(keyword) ||
                                                c.aq.Url.Contains(keyword) ||
                                                c.aq.InstantMessage.Contains(keyword) ||
                                                c.aq.CustomField.Contains(keyword) ||
                                                c.aq.Note.Contains(keyword) ||
                                                c.aq.Event.Contains(keyword));
                }
            });
            // AsExpandable is needed here too, because predicate.And embeds Invoke calls that
            // LinqKit must expand before EF can translate them.
            var ans = queryableBy.AsQueryable().AsExpandable().Where(predicate).Select(s => s.c);
            return ans;
        }

        #endregion Private Methods

        #region GetDeleted

        /// <summary>
        /// Returns guids of contacts flagged deleted whose ModifiedTimeUTC lies within the range,
        /// ends inclusive, oldest first. This query has no account or category filter. BeginDate is
        /// raised to SqlDateTime.MinValue, the smallest value SQL Server datetime accepts, so an
        /// earlier .NET date such as DateTime.MinValue does not fail as a parameter. dateRange must
        /// not be null, because BeginDate is read before any check.
        /// </summary>
        public IList<Guid> GetGuidByDeleted(WCContactSummaryDateRange dateRange)
        {
            var beginDate = dateRange.BeginDate;
            if (beginDate.CompareTo(SqlDateTime.MinValue.Value) < 0)
                beginDate = SqlDateTime.MinValue.Value;

            var db = Context;
            var ans = db.Set<Contact>().Where(cnt => cnt.IsDelete == true && cnt.ModifiedTimeUTC >= beginDate
                                                        && cnt.ModifiedTimeUTC <= dateRange.EndDate).OrderBy(cnt => cnt.ModifiedTimeUTC).Select(cnt => cnt.Guid).ToList();

            return ans;
        }

        /// <summary>
        /// Starts from every contact flagged deleted, with no permission join. It narrows by date,
        /// then by keywords, and MakeWCContactSummaryList applies query conditions, ordering and
        /// paging.
        /// </summary>
        public IList<WCContactSummary> GetByDeleted(Guid accountGuid, string keywords = null, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            DbContext db = Context;
            // 過濾
            IQueryable<Contact> filted = db.Set<Contact>().Where(cnt => cnt.IsDelete == true);

            filted = FilterDateTime(filted, dateRange);
            filted = FilterKeyword(filted, keywords);

            return MakeWCContactSummaryList(filted, accountGuid, queryConditions, order, pageInfo);
        }

        #endregion GetDeleted

        #region GetContact

        /// <summary>
        /// Readable, non-deleted contacts narrowed by keywords and then by date. No structured
        /// conditions are passed, only order and paging.
        /// </summary>
        public IList<WCContactSummary> GetByKeywordsOfCategory(Guid accountGuid, string keywords, WCContactSummaryDateRange dateRange = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            var query = FilterKeyword(GetAllReadable(accountGuid), keywords);
            query = FilterDateTime(query, dateRange);
            return MakeWCContactSummaryList(query, accountGuid, null, order, pageInfo);
        }

        /// <summary>
        /// Get my card!!
        /// </summary>
        public IList<WCContactSummary> GetByQueryConditionOfMyCard(Guid accountGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            // The "my card" categories are the account's FavoriteCategoryV11 entries, taken from
            // GetAll. GetGuidByCategoryGuids then drops any the account cannot read.
            FavoriteCategoryV11Repository favRepo = new FavoriteCategoryV11Repository(this.Context);
            List<Guid> myCardCategoryGuid = favRepo.GetAll(accountGuid).Select(obj => obj.CategoryGuid).ToList();
            // Returns guids already ordered and paged. Each guid is then loaded as a summary, one
            // lookup per guid, keeping that order.
            IList<Guid> ansGuid = GetGuidByCategoryGuids(accountGuid, myCardCategoryGuid, dateRange, queryConditions, order, pageInfo);

            // Returns null rather than an empty list when nothing matches, so callers must check
            // for null.
            if (ansGuid == null || !ansGuid.Any())
            {
                return null;
            }
            List<WCContactSummary> ans = new List<WCContactSummary>();
            foreach (var guid in ansGuid)
            {
                // GetContactSummary returns null for a guid it cannot find, and that null is added
                // to the list as is.
                WCContactSummary contSummary = GetContactSummary(accountGuid, guid);
                ans.Add(contSummary);
            }

            return ans;
        }

        /// <summary>
        /// Keyword form of the my-card search. Keywords are split on spaces and tabs, and each part
        /// becomes an AllFields field under IsOr, so a contact matching any word in any field is
        /// returned. Example: "ann acme" makes two fields and returns the union of their matches.
        /// Null or empty keywords return null without querying.
        /// </summary>
        public IList<WCContactSummary> GetByKeywordsOfMyCard(Guid accountGuid, string keywords, WCContactSummaryDateRange dateRange = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            if (String.IsNullOrEmpty(keywords))
            {
                return null;
            }
            FavoriteCategoryV11Repository favRepo = new FavoriteCategoryV11Repository(this.Context);
            List<Guid> myCardCategoryGuid = favRepo.GetAll(accountGuid).Select(obj => obj.CategoryGuid).ToList();

            var queryConditions = new WCContactQueryCondition();
            queryConditions.IsOr = true;
            queryConditions.QueryFields = new List<WCContactQueryField>();
            // Adjacent separators produce empty parts. Those become fields with an empty Value,
            // for which MergeQueryCondition builds no predicate.
            var keys = keywords.Split(" \t".ToCharArray());
            foreach (var key in keys)
            {
                queryConditions.QueryFields.Add(new WCContactQueryField()
                {
                    FieldType = WCContactQueryFieldType.AllFields,
                    Value = key
                });
            }
            {
                IList<Guid> ansGuid = GetGuidByCategoryGuids(accountGuid, myCardCategoryGuid, dateRange, queryConditions, order, pageInfo);
                if (ansGuid == null || !ansGuid.Any())
                {
                    return null;
                }
                List<WCContactSummary> ans = new List<WCContactSummary>();
                foreach (var guid in ansGuid)
                {
                    WCContactSummary contSummary = GetContactSummary(accountGuid, guid);
                    ans.Add(contSummary);
                }

                return ans;
            }
        }

        /// <summary>
        /// Readable contacts narrowed by date. Query conditions, ordering and paging are left to
        /// MakeWCContactSummaryList.
        /// </summary>
        public IList<WCContactSummary> GetByQueryCondition(Guid accountGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            var db = this.Context;
            IQueryable<Contact> query = GetAllReadable(accountGuid);
            query = FilterDateTime(query, dateRange);

            return MakeWCContactSummaryList(query, accountGuid, queryConditions, order, pageInfo);
        }

        /// <summary>
        /// Reports whether any contact exists in the account's favourite categories. Guid.Empty as
        /// favCategoryGuid means every favourite the account has permission on. Otherwise the
        /// favourite is resolved to its real category by GetCategoryGuid, which also performs the
        /// permission check; any answer other than RetCode.True returns false.
        /// </summary>
        public bool GetByAnyOfMyCard(Guid accountGuid, Guid favCategoryGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null)
        {
            var db = Context;
            FavoriteCategoryV11Repository favRepo = new FavoriteCategoryV11Repository(this.Context);
            IQueryable<Contact> query = null;
            {
                HashSet<Guid> cateMap = new HashSet<Guid>();
                if (favCategoryGuid.Equals(Guid.Empty))
                {

                    List<FavoriteCategoryV11> favorites = favRepo.GetAllWithPermission(accountGuid).ToList();
                    favorites.ForEach(fav => cateMap.Add(fav.CategoryGuid));
                }
                else
                {
                    Guid categoryGuid = Guid.Empty;
                    // Check permission
                    var ret = favRepo.GetCategoryGuid(accountGuid, favCategoryGuid, out categoryGuid);
                    if (ret != RetCode.True)
                    {
                        return false;
                    }

                    cateMap.Add(categoryGuid);
                }

                // No categories to search, so the method returns false without running a contact
                // query.
                if (!cateMap.Any())
                {
                    // Do nothing
                    return false;
                }

                // Starts from map rows, so a contact in two chosen categories appears twice. Only
                // Any is asked of the result, so the repeats do not change the answer.
                query = Context.Set<ContactCategoryMap>().Where(map => cateMap.Contains(map.CategoryGuid)).Select(map => map.Contact);
            }
            if (dateRange != null)
            {
                query = FilterDateTime(query, dateRange);
            }

            // Without conditions, a plain Any is enough. With conditions, GetContactMetaDataTemp
            // builds the query, and a null result from it is read as no match.
            if (queryConditions == null)
            {
                return query.Any();
            }
            else
            {
                var anyResult = GetContactMetaDataTemp(query, accountGuid, queryConditions, null, null);
                if (anyResult == null)
                {
                    return false;
                }
                return anyResult.Any();
            }
        }

        /// <summary>
        /// The same existence check over readable contacts. Guid.Empty as categoryGuid keeps all
        /// readable categories, because FilterCategory then returns its input.
        /// </summary>
        public bool GetByAny(Guid accountGuid, Guid categoryGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null)
        {
            var db = Context;

            var query = GetAllReadable(accountGuid);

            query = FilterCategory(query, categoryGuid);

            query = FilterDateTime(query, dateRange);

            var anyResult = GetContactMetaDataTemp(query, accountGuid, queryConditions, null, null);
            if (anyResult == null)
            {
                return false;
            }
            return anyResult.Any();
        }

        #endregion GetContact

        /// <summary>
        /// Contacts linked to one category through the map. With includeDelete true, deleted
        /// contacts stay in the set; the contact-level sync query passes true, while the image and
        /// event sync queries pass false.
        /// </summary>
        private IQueryable<Contact> _ContactInCategory(Guid categoryGuid, bool includeDelete)
        {
            var db = base.Context;
            var contacts = db.Set<ContactCategoryMap>().Where(rel => rel.CategoryGuid.Equals(categoryGuid)).Select(rel => rel.Contact);
            if (includeDelete)
                return contacts;
            return contacts.Where(obj => obj.IsDelete == false);
        }

        /// <summary>
        /// Same result as includeDelete false, but the IsDelete test is written inside the map
        /// query.
        /// </summary>
        private IQueryable<Contact> _ContactInCategory(Guid categoryGuid)
        {
            var db = base.Context;
            var contacts = db.Set<ContactCategoryMap>().Where(rel => rel.CategoryGuid.Equals(categoryGuid) && rel.Contact.IsDelete == false).Select(rel => rel.Contact);

            return contacts;
        }

        /// <summary>
        /// Contacts linked to any category in the list, which becomes an IN clause; deleted
        /// contacts are left out. A contact in several listed categories appears once per map row.
        /// </summary>
        private IQueryable<Contact> _ContactInCategoryList(List<Guid> categoryGuids)
        {
            var db = base.Context;
            var contacts = db.Set<ContactCategoryMap>().Where(rel => categoryGuids.Contains(rel.CategoryGuid) && rel.Contact.IsDelete == false).Select(rel => rel.Contact);

            return contacts;
        }

        /// <summary>
        /// 建議使用GetGuidByCategoryGuid，語意更為清晰
        /// </summary>
        public IList<WCContactSummary> GetByCategoryGuid(Guid accountGuid, Guid categoryGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null, WCContactIndexInfo indexInfo = null)
        {
            // An unreadable category returns null, not an empty list, so callers must handle null.
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            var query = _ContactInCategory(categoryGuid);
            query = FilterDateTime(query, dateRange);
            query = FilterIndex(query, indexInfo);
            return MakeWCContactSummaryList(query, accountGuid, queryConditions, order, pageInfo);
        }

        /// <summary>
        /// Full Contact entities in the category, deleted ones included, whose own ModifiedTimeUTC
        /// or any image's ModifiedTimeUTC is at or after the given time. The result is not paged.
        /// </summary>
        public List<Contact> GetModifiedByCategoryGuid(Guid accountGuid, Guid categoryGuid, DateTime fromModifiedTimeUTC)
        {
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            var originalQ = this._ContactInCategory(categoryGuid, true);

            var queryable = originalQ.Where(obj => obj.ModifiedTimeUTC >= fromModifiedTimeUTC || obj.ImageSet.Any(img => img.ModifiedTimeUTC >= fromModifiedTimeUTC));
            return queryable.ToList();
        }

        /// <summary>
        /// This api with paging.
        /// But when the lastModifiedTime range is totally outside the range, that is, the value is much less the data in dbs, lastModifiedTime ==> old
        /// will return empty set, not the expected result.
        /// User should check the paging total. To get next set call me again!
        /// user should call "get modified lastModifiedTime: NULL ==> sync apple to wc"
        /// to get an effective lastModifiedTime.
        /// </summary>
        public List<Contact> GetModifiedContactsByCategoryGuid(Guid accountGuid, Guid categoryGuid, DateTime fromModifiedTimeUTC, DateTime toModifiedTimeUTC, int pageNumber, int numberInPage, out int totalNumber)
        {
            // Set before the permission check, so a denied call returns null with totalNumber at
            // zero.
            totalNumber = 0;
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            var originalQ = this._ContactInCategory(categoryGuid, true);

            // Turns the 1-based page into a 0-based one; 0 or a negative page is treated as page
            // 1. Example: page 3 with numberInPage 50 skips 100 rows and takes 50.
            pageNumber = Math.Max(0, pageNumber - 1);  // pageNumber started at 1.
            int skipCount = pageNumber * numberInPage;

            // Both bounds are inclusive. Ordering by ModifiedTimeUTC gives Skip/Take a stable
            // sequence from page to page.
            originalQ = originalQ.Where(cnt => cnt.ModifiedTimeUTC >= fromModifiedTimeUTC && cnt.ModifiedTimeUTC <= toModifiedTimeUTC);

            var orderQ = originalQ.OrderBy(cnt => cnt.ModifiedTimeUTC);

            // Counts the whole filtered set before Skip/Take as a separate query, so the caller
            // can tell how many pages remain.
            totalNumber = orderQ.Count();
            var queryable = orderQ.Skip(skipCount).Take(numberInPage);

            return queryable.ToList();
        }

        /// <summary>
        /// This api with paging.
        /// But when the lastModifiedTime range is totally outside the range, that is, the value is much less the data in dbs, lastModifiedTime ==> old
        /// will return empty set, not the expected result.
        /// User should check the paging total. To get next set call me again!
        /// user should call "get modified lastModifiedTime: NULL ==> sync apple to wc"
        /// to get an effective lastModifiedTime.
        /// 
        /// This API return modified image
        /// </summary>
        public List<ContactImage> GetModifiedContactImageByCategoryGuid(Guid accountGuid, Guid categoryGuid, DateTime fromModifiedTimeUTC, DateTime toModifiedTimeUTC, int pageNumber, int numberInPage, out int totalNumber)
        {
            totalNumber = 0;
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            // Only contacts that are not deleted are searched. Their image rows are filtered on
            // modification time alone, not on the image's own IsDelete flag.
            var originalQ = this._ContactInCategory(categoryGuid, false);

            pageNumber = Math.Max(0, pageNumber - 1);  // pageNumber started at 1.
            int skipCount = pageNumber * numberInPage;
            // NOTE!!! this api with paging.
            // But when the lastModifiedTime range is totally outside the range, that is, the value is much less the data in dbs, lastModifiedTime ==> old
            // will return empty set, not the expected result.
            // User should check the paging Total!
            // user should call "get modified lastModifiedTime: NULL ==> sync apple to wc"
            // to get an effective lastModifiedTime
            var queryable =
                originalQ.SelectMany(cnt => cnt.ImageSet, (cnt, cntImg) => new {cnt, cntImg})
                         .Where(h => h.cntImg.ModifiedTimeUTC >= fromModifiedTimeUTC && h.cntImg.ModifiedTimeUTC <= toModifiedTimeUTC)
                         .OrderBy(h => h.cntImg.ModifiedTimeUTC)
                         .Select(h => h.cntImg);

            // Total of matching images across all pages, counted before paging.
            totalNumber = queryable.Count();
            var paging = queryable.Skip(skipCount).Take(numberInPage);

            return paging.ToList();
        }

        /// <summary>
        /// This api with paging.
        /// But when the lastModifiedTime range is totally outside the range, that is, the value is much less the data in dbs, lastModifiedTime ==> old
        /// will return empty set, not the expected result.
        /// User should check the paging total. To get next set call me again!
        /// user should call "get modified lastModifiedTime: NULL ==> sync apple to wc"
        /// to get an effective lastModifiedTime.
        /// 
        /// This API return modified event
        /// </summary>
        public List<ContactEvent> GetModifiedContactEventByCategoryGuid(Guid accountGuid, Guid categoryGuid, DateTime fromModifiedTimeUTC, DateTime toModifiedTimeUTC, int pageNumber, int numberInPage, out int totalNumber)
        {
            totalNumber = 0;
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            // Same approach as the image query, but over each non-deleted contact's EventSet.
            var originalQ = this._ContactInCategory(categoryGuid, false);

            pageNumber = Math.Max(0, pageNumber - 1);  // pageNumber started at 1.
            int skipCount = pageNumber * numberInPage;
            // NOTE!!! this api with paging.
            // But when the lastModifiedTime range is totally outside the range, that is, the value is much less the data in dbs, lastModifiedTime ==> old
            // will return empty set, not the expected result.
            // User should check the paging Total!
            // user should call "get modified lastModifiedTime: NULL ==> sync apple to wc"
            // to get an effective lastModifiedTime
            var queryable =
                originalQ.SelectMany(cnt => cnt.EventSet, (cnt, cntEvt) => new {cnt, cntEvt})
                         .Where(h => h.cntEvt.ModifiedTimeUTC >= fromModifiedTimeUTC && h.cntEvt.ModifiedTimeUTC <= toModifiedTimeUTC)
                         .OrderBy(h => h.cntEvt.ModifiedTimeUTC)
                         .Select(h => h.cntEvt);

            // Total of matching events across all pages, counted before paging.
            totalNumber = queryable.Count();
            var paging = queryable.Skip(skipCount).Take(numberInPage);

            return paging.ToList();

        }


        /// <summary>
        /// Like GetByCategoryGuid, but returns only contact guids, in the order and page chosen by
        /// GetContactMetaDataTemp. An unreadable category still returns null, while a null result
        /// from GetContactMetaDataTemp becomes an empty list here.
        /// </summary>
        public IList<Guid> GetGuidByCategoryGuid(Guid accountGuid, Guid categoryGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null, WCContactIndexInfo indexInfo = null)
        {
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            var query = _ContactInCategory(categoryGuid);
            query = FilterDateTime(query, dateRange);
            query = FilterIndex(query, indexInfo);

            var result = GetContactMetaDataTemp(query, accountGuid, queryConditions, order, pageInfo);
            if (result == null)
            {
                return new List<Guid>();
            }

            var ans = result.Select(obj => obj.c.Guid).ToList();
            return ans;
        }

        /// <summary>
        /// Contact guids across several categories. A null or empty input returns null. Only
        /// readable categories are kept. With more than 10 categories, one query fetches every
        /// readable category and each input is tested against a HashSet; with 10 or fewer, each
        /// category gets its own permission check. Example: 25 guids cost one permission query, and
        /// 4 guids cost four. Both paths keep the same categories.
        /// </summary>
        public IList<Guid> GetGuidByCategoryGuids(Guid accountGuid, IList<Guid> categoryGuids, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null, WCContactIndexInfo indexInfo = null)
        {
            if (categoryGuids == null || !categoryGuids.Any())
            {
                return null;
            }

            List<Guid> expectedReadableGuid = new List<Guid>();
            if (categoryGuids.Count() > 10) // to reduce the times of call db
            {
                var readableCategories = GetAllReadableCategories(accountGuid);
                HashSet<Guid> hash = new HashSet<Guid>(readableCategories);
                foreach (var item in categoryGuids)
                {
                    if (hash.Contains(item))
                        expectedReadableGuid.Add(item);
                }
            }
            else
            {
                foreach (var item in categoryGuids)
                {
                    if (IsCategoryReadable(accountGuid, item))
                        expectedReadableGuid.Add(item);
                }
            }

            // None of the given categories is readable, so the method returns null without a
            // contact query.
            if (!expectedReadableGuid.Any())
                return null;

            var query = _ContactInCategoryList(expectedReadableGuid);
            query = FilterDateTime(query, dateRange);

            var result = GetContactMetaDataTemp(query, accountGuid, queryConditions, order, pageInfo);
            // Here a null result becomes null; the single-category GetGuidByCategoryGuid returns
            // an empty list instead.
            if (result == null)
            {
                return null;
            }

            var ans = result.Select(obj => obj.c.Guid).ToList();
            return ans;
        }


        /// <summary>
        /// Row shape for building summaries: the contact, its ContactAid metadata, and
        /// LatestModifiedTime, which the ContactOrImageModifiedTimeUTC sort uses. GetContactSummary
        /// and GetContactSummaries fill only c and md.
        /// </summary>
        private class ContactMetaDataTemp
        {
            public Contact c { get; set; }
            public ContactAid md { get; set; }
            public DateTime LatestModifiedTime { get; set; }
        }

        /// <summary>
        /// Loads a full WCContact for each guid through ContactRepository, one call per guid, in
        /// input order. Null or empty input gives an empty list, not null.
        /// </summary>
        public List<WCContact> TurnToWCContactWithGuidList(IList<Guid> contactGuidList)
        {
            var ans = new List<WCContact>();
            if (contactGuidList == null || !contactGuidList.Any())
            {
                return ans;
            }
            var contactRepo = new ContactRepository(Context);
            foreach (var guid in contactGuidList)
            {
                WCContact item = contactRepo.GetByGuid(guid);
                ans.Add(item);
            }
            return ans;
        }

        /// <summary>
        /// Collects every favourite category the account has permission on, resolves ordered and
        /// paged contact guids across them, then builds summaries. A null guid list flows through,
        /// and GetContactSummaries returns null for it.
        /// </summary>
        public IList<WCContactSummary> GetAllFavorite(Guid accountGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            var repo = new FavoriteCategoryV11Repository(Context);
            var resultGuids = repo.GetAllWithPermission(accountGuid).Select(obj => obj.CategoryGuid).ToList();

            var ansGuid = GetGuidByCategoryGuids(accountGuid, resultGuids, dateRange, queryConditions, order, pageInfo);
            var ans = GetContactSummaries(accountGuid, ansGuid);
            return ans;
        }

        public IList<WCContactSummary> GetUnfiledFavorite(Guid accountGuid, WCContactSummaryDateRange dateRange = null, WCContactQueryCondition queryConditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            var query = FilterUnfiledFavorite(accountGuid);
            query = FilterDateTime(query, dateRange);

            return MakeWCContactSummaryList(query, accountGuid, queryConditions, order, pageInfo);
        }

        /// <summary>
        /// Runs the base SaveChanges inside a TransactionScope with Required, ReadCommitted
        /// isolation and a one-minute timeout. Required joins an ambient transaction if one exists,
        /// in which case the commit happens only when the outermost scope completes.
        /// </summary>
        public override int SaveChanges()
        {
            {
                TransactionOptions trxOptions = new TransactionOptions()
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = new TimeSpan(0, 1, 0),
                };
                using (TransactionScope trxScope = new TransactionScope(TransactionScopeOption.Required,
                    trxOptions))
                {
                    int ans = base.SaveChanges();
                    // Marks the scope complete, so disposing it commits. If base.SaveChanges
                    // throws, Complete is never reached and disposal rolls the changes back.
                    trxScope.Complete();
                    return ans;
                }
            }
        }

        /// <summary>
        /// Maps the requested sort onto the query. A null order, Default, Category, Favorite,
        /// HasImages and any unlisted value all sort newest-modified first, and Desc is ignored in
        /// those cases. Text columns are trimmed before comparing, so leading or trailing spaces do
        /// not move a row. Creator and the time columns are compared untrimmed.
        /// </summary>
        private IOrderedQueryable<ContactMetaDataTemp> OrderByProcess(IQueryable<ContactMetaDataTemp> joinFieldResult, WCContactSummaryOrder order)
        {
            IOrderedQueryable<ContactMetaDataTemp> orderByResult = null;

            if (order == null)
            {
                orderByResult = joinFieldResult.OrderByDescending(o => o.c.ModifiedTimeUTC);
                return orderByResult;
            }

            switch (order.OrderBy)
            {
                case WCContactSummaryFieldType.Default:
                    orderByResult = joinFieldResult.OrderByDescending(o => o.c.ModifiedTimeUTC);
                    break;

                case WCContactSummaryFieldType.FirstName:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.FirstName.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.FirstName.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.MiddleName:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.MiddleName.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.MiddleName.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.LastName:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.LastName.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.LastName.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.DisplayName:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Name.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Name.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.DisplayFirstLastName:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.NameFL.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.NameFL.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.DisplayLastFirstName:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.NameLF.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.NameLF.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Company:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Company.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Company.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Department:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Department.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Department.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Job:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Job.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Job.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.CreateTimeUTC:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.c.CreatedTimeUTC);
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.c.CreatedTimeUTC);
                    }
                    break;

                case WCContactSummaryFieldType.ModifiedTimeUTC:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.c.ModifiedTimeUTC);
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.c.ModifiedTimeUTC);
                    }
                    break;

                // Sorts on LatestModifiedTime from the temp row rather than on a contact column.
                case WCContactSummaryFieldType.ContactOrImageModifiedTimeUTC:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.LatestModifiedTime);
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.LatestModifiedTime);
                    }
                    break;

                case WCContactSummaryFieldType.Phone:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Phone.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Phone.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Fax:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Fax.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Fax.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.CellPhone:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.CellPhone.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.CellPhone.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Address:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Address.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Address.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Email:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Email.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Email.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Url:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Url.Trim());
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Url.Trim());
                    }
                    break;

                case WCContactSummaryFieldType.Creator:
                    if (order.Desc)
                    {
                        orderByResult = joinFieldResult.OrderByDescending(o => o.md.Creator);
                    }
                    else
                    {
                        orderByResult = joinFieldResult.OrderBy(o => o.md.Creator);
                    }
                    break;

                case WCContactSummaryFieldType.Category:
                case WCContactSummaryFieldType.Favorite:
                case WCContactSummaryFieldType.HasImages:
                default:
                    orderByResult = joinFieldResult.OrderByDescending(o => o.c.ModifiedTimeUTC);
                    break;
            }

            return orderByResult;
        }

        /// <summary>
        /// Applies 1-based paging. Example: Page 3 with PerPage 20 skips 40 rows and takes 20. Page
        /// 0 or below clamps the skip to 0. When pageInfo.Total, supplied by the caller, is less
        /// than the skip count, null is returned to signal a page past the end. A null pageInfo
        /// returns the source unpaged.
        /// </summary>
        private IQueryable<ContactMetaDataTemp> MakePaging(IQueryable<ContactMetaDataTemp> source, WCContactSummaryPageInfo pageInfo)
        {
            if (pageInfo != null)
            {
                var perPage = pageInfo.PerPage;
                // Note that page started from 1
                var skipPage = (pageInfo.Page - 1) * pageInfo.PerPage;

                if (skipPage < 0)
                {
                    skipPage = 0;
                }

                if (pageInfo.Total < skipPage)
                {
                    return null;
                }
                var myPage = source.Skip(skipPage).Take(pageInfo.PerPage);
                return myPage;
            }
            else
            {
                return source;
            }
        }

        /// <summary>
        /// Builds summaries from a contact query. GetContactMetaDataTemp applies conditions, order
        /// and paging; a null from it is passed on as null, and null rows are skipped.
        /// </summary>
        private IList<WCContactSummary> MakeWCContactSummaryList(IQueryable<Contact> contacts, Guid accountGuid, WCContactQueryCondition conditions = null, WCContactSummaryOrder order = null, WCContactSummaryPageInfo pageInfo = null)
        {
            var contactWithMetaData = GetContactMetaDataTemp(contacts, accountGuid, conditions, order, pageInfo);

            if (contactWithMetaData == null)
            {
                return null;
            }

            var ans = new List<WCContactSummary>();
            // Runs the query once, so each conversion works on rows already loaded; the conversion
            // then reads navigation properties and may save changes.
            var result = contactWithMetaData.ToList();

            foreach (var item in result)
            {
                if (item != null)
                {
                    WCContactSummary summary = __TurnToWCContactSummary(accountGuid, item);

                    ans.Add(summary);
                }
            }

            return ans;
        }

        /// <summary>
        /// Turn ContactMetaDataTemp to WCContactSummary
        /// </summary>
        private WCContactSummary __TurnToWCContactSummary(Guid accountGuid, ContactMetaDataTemp temp)
        {
            // Identity, row version, timestamps and SHA1 come from the contact. Names, display
            // names, company and contact fields come from the metadata row, with NameFL and NameLF
            // mapped to DisplayFirstLastName and DisplayLastFirstName.
            WCContactSummary summary = new WCContactSummary()
            {
                Guid = temp.c.Guid,
                RowVersion = temp.c.RowVersion,

                CreatedTimeUTC = temp.c.CreatedTimeUTC,
                ModifiedTimeUTC = temp.c.ModifiedTimeUTC,

                SHA1 = temp.c.GetSHA1(),

                FirstName = temp.md.FirstName,
                MiddleName = temp.md.MiddleName,
                LastName = temp.md.LastName,

                Name = temp.md.Name,
                DisplayFirstLastName = temp.md.NameFL,
                DisplayLastFirstName = temp.md.NameLF,

                Company = temp.md.Company,
                Department = temp.md.Department,
                Job = temp.md.Job,

                Address = temp.md.Address,
                Url = temp.md.Url,
                Email = temp.md.Email,

                Phone = temp.md.Phone,
                Fax = temp.md.Fax,
                CellPhone = temp.md.CellPhone,

                Creator = temp.md.Creator
            };

            // The three fill steps run in this order; the last one, LazyFillContactCreator, can
            // write to the database.
            FillCategory(temp, summary);

            FillHasImages(temp, summary);

            LazyFillContactCreator(temp, summary);

            return summary;
        }

        /// <summary>
        /// Acts only when the stored Creator is empty and the contact has an owner. It writes the
        /// owner's DisplayName into both ContactMetadata.Creator and ContactQueryAid.Creator, then
        /// calls Context.SaveChanges. That is the DbContext save, not the transactional override
        /// above, and it also saves any other pending changes tracked by the shared context.
        /// </summary>
        private void LazyFillContactCreator(ContactMetaDataTemp conTemp, WCContactSummary summary)
        {
            var alreadyHasCreator = !String.IsNullOrEmpty(summary.Creator);
            if (alreadyHasCreator)
                return;

            string defaultCreator = "admin"; // original admin

            if (conTemp.c.OwnerGuid != null && conTemp.c.Owner != null)
            {
                defaultCreator = conTemp.c.Owner.DisplayName;

                var contact = conTemp.c;
                contact.ContactMetadata.Creator = defaultCreator;
                contact.ContactQueryAid.Creator = defaultCreator;

                Context.SaveChanges();
            }
        }

        private static void FillCategory(ContactMetaDataTemp conTemp, WCContactSummary summary)
        {
            // Only the first category map is used, so a contact in several categories reports just
            // one. The path is a backslash followed by the name; for example, category "Clients"
            // gives "\Clients". With no map, Category and CategoryGuid keep their defaults.
            var map = conTemp.c.CategorySet.FirstOrDefault();
            if (map == null)
            {
                return;
            }
            var cate = map.Category;

            summary.Category = @"\" + cate.CategoryName;
            summary.CategoryGuid = cate.Guid;
        }

        private static void FillHasImages(ContactMetaDataTemp conTemp, WCContactSummary summary)
        {
            // Only non-deleted images count. Flags are ORed together, so a front image plus a rear
            // image gives Front|Rear; other image types are ignored.
            var imgTypes = conTemp.c.ImageSet.Where(img => img.IsDelete == false).Select(img => img.ImageType).ToList();
            summary.HasImages = WCHasImageType.None;
            foreach (var imgType in imgTypes)
            {
                if (imgType == WCCContactImageType.FrontCard)
                    summary.HasImages |= WCHasImageType.Front;
                else if (imgType == WCCContactImageType.RearCard)
                    summary.HasImages |= WCHasImageType.Rear;
                else if (imgType == WCCContactImageType.IDPhoto)
                    summary.HasImages |= WCHasImageType.IDPhoto;
            }
        }

        /// <summary>
        /// Find returns an entity the context is already tracking before it queries the database.
        /// No permission check is made here; accountGuid is only passed through. An unknown guid
        /// returns null.
        /// </summary>
        public WCContactSummary GetContactSummary(Guid accountGuid, Guid contactGuid)
        {
            var contact = Context.Set<Contact>().Find(contactGuid);
            if (contact == null)
            {
                return null;
            }

            var conMetaTemp = new ContactMetaDataTemp();

            conMetaTemp.c = contact;
            conMetaTemp.md = contact.ContactMetadata;

            var summary = __TurnToWCContactSummary(accountGuid, conMetaTemp);
            return summary;
        }

        /// <summary>
        /// Runs one query per guid, keeps input order, and skips guids with no contact. Null input,
        /// or no contact found at all, returns null.
        /// </summary>
        public List<WCContactSummary> GetContactSummaries(Guid accountGuid, IList<Guid> contactGuids)
        {
            if (contactGuids == null)
            {
                return null;
            }
            var conMetaTempList = new List<ContactMetaDataTemp>();
            foreach (var item in contactGuids)
            {
                var contact = Context.Set<Contact>().SingleOrDefault(obj => obj.Guid.Equals(item));
                if (contact != null)
                {
                    conMetaTempList.Add(new ContactMetaDataTemp() { c = contact, md = contact.ContactMetadata });
                }
            }

            if (conMetaTempList == null || !conMetaTempList.Any())
            {
                return null;
            }

            var ansList = new List<WCContactSummary>();
            foreach (var item in conMetaTempList)
            {
                var summary = __TurnToWCContactSummary(accountGuid, item);
                ansList.Add(summary);
            }
            return ansList;
        }

        /// <summary>
        /// Collects the distinct CategoryGuid values of the summaries, including Guid.Empty for
        /// summaries with no category, and asks CategoryRepository for their path info in one call.
        /// It then writes Permission (cast to long) and RelativePath back onto each summary. Every
        /// summary's category must be a key in the returned dictionary, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void FillContactPathPermissionInfo(Guid accountGuid, WCCategoryPathType pathType, List<WCContactSummary> summaryList)
        {
            if (summaryList == null || !summaryList.Any())
            {
                return;
            }
            var repo = new CategoryRepository(Context);
            var setIn = new HashSet<Guid>();
            foreach (var item in summaryList)
            {
                setIn.Add(item.CategoryGuid);
            }
            Dictionary<Guid, WCCategoryPathInfo> ret = null;
            repo.GetCategoryPathInfo(accountGuid, setIn, pathType, out ret);
            foreach (var item in summaryList)
            {
                var pathInfo = ret[item.CategoryGuid];
                item.PermissionType = (long)pathInfo.Permission;
                item.RelativePath = pathInfo.RelativePath;
            }
        }
    }
}
