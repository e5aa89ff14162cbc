/*
 * Stores, queries and purges system log rows, and seeds default database records.
 * PostActionEventArgs carries the details of one action. Log_PostActionEvent copies them into a
 * WCCSystemLog and only adds it to the context. The login and logout methods add a row and save at
 * once through a SaveChanges override that wraps the save in a transaction. Log_Login may first
 * purge old rows, at most roughly once per configured period. SystemDefaultRepository creates
 * DbInfo key/value rows, a system account group, a normal account and the root contact category
 * when they are missing, and calls no SaveChanges itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Transactions;

using WCDatabase.DataModels;
using WCDatabase.Models;

using System.Linq.Expressions;

using log4net;

using TTEntityFramework.Extensions;

namespace WCDatabase.Repository
{
    #region Post Action Event Arguments
    
    /// <summary>
    /// A post action event handling class for contact category. 
    /// It's designed to log from category operations such as edit category, delete contact etc.
    /// </summary>
    public class PostActionEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps the context the action ran on. The setter is private, so the context cannot change
        /// after construction.
        /// </summary>
        public PostActionEventArgs(DbContext db)
        {
            DbContext = db;
        }

        public DbContext DbContext { get; private set; }

        public WCDatabase.Models.WCCSysLogActionType ActionType { get; set; }

        public WCDatabase.Models.WCCSysLogTargetType TargetType { get; set; }

        /// <summary>
        /// Log_PostActionEvent copies this into WCCSystemLog.TargetGuid, and TargetType into
        /// TargetGuidType.
        /// </summary>
        public Guid TargetGuid { get; set; }

        public string CategorySource { get; set; }

        public string CategoryDestination { get; set; }

        public bool ActionResult { get; set; }

        public string Description { get; set; }
    }
    #endregion

    #region SystemDefaultRepository
    /// <summary>
    /// Seeding helpers that work on DbInfo and on other sets reached through the same context.
    /// </summary>
    internal class SystemDefaultRepository : Repository<DbInfo>
    {
        public SystemDefaultRepository(DbContext db)
            : base(db)
        {
        }

        /// <summary>
        /// Looks the key up with SingleOrDefault, which throws if several rows share it. A missing
        /// key gets a new row added to the set. Either way the value is then written, encrypted or
        /// plain according to secure.
        /// </summary>
        internal void AddOrUpdateDbInfo<T>(string key, T value,
            bool secure = false)
        {
            DbInfo info = this.Set.SingleOrDefault(obj => obj.Key.Equals(key));
            if (info == null)
            {
                info = new DbInfo()
                {
                    Key = key,
                };
                this.Set.Add(info);
            }

            if (secure)
            {
                info.SecureSetValue<T>(value);
            }
            else
            {
                info.SetValue<T>(value);
            }
        }

        /// <summary>
        /// Unlike AddOrUpdateDbInfo, an existing key is left untouched even when its stored value
        /// differs; the value is only written for a newly created row.
        /// </summary>
        internal void AddDbInfoIfNotExist<T>(string key, T value,
            bool secure = false)
        {
            DbInfo info = this.Set.SingleOrDefault(obj => obj.Key.Equals(key));
            if (info == null)
            {
                info = new DbInfo()
                {
                    Key = key,
                };
                this.Set.Add(info);

                if (secure)
                {
                    info.SecureSetValue<T>(value);
                }
                else
                {
                    info.SetValue<T>(value);
                }
            }
        }

        /// <summary>
        /// Same as the first AddOrUpdateDbInfo, with a callback for a changed value. The comparison
        /// uses the secure or plain form that matches how the value is written.
        /// </summary>
        internal void AddOrUpdateDbInfo<T>(string key, T value,
            Action updateAction, bool secure = false)
        {
            DbInfo info = this.Set.SingleOrDefault(obj => obj.Key.Equals(key));
            if (info != null)
            {
                // Runs updateAction only when the stored value differs from the new one, then writes the
                // value either way. A new key never triggers updateAction.
                bool valueEqual = (secure) ?
                    info.IsSecureValueEqual<T>(value) :
                    info.IsValueEqual<T>(value);
                if (!valueEqual)
                {
                    updateAction();
                }
            }
            else if (info == null)
            {
                info = new DbInfo()
                {
                    Key = key,
                };
                this.Set.Add(info);
            }

            if (secure)
            {
                info.SecureSetValue<T>(value);
            }
            else
            {
                info.SetValue<T>(value);
            }
        }

        /// <summary>
        /// Matches on the Guid only, so an existing group with a different name is neither renamed
        /// nor retyped.
        /// </summary>
        internal void AddGroupIfNotExist(string sysGroupName, Guid groupGuid)
        {
            DbSet<AccountGroup> accountGroupSet = this.Context.Set<AccountGroup>();
            AccountGroup group = accountGroupSet.SingleOrDefault(
                obj => obj.Guid.Equals(groupGuid));
            if (group == null)
            {
                group = new AccountGroup()
                {
                    Guid = groupGuid,
                    GroupName = sysGroupName,
                    GroupType = AccountGroupType.System,
                };
                accountGroupSet.Add(group);
            }
        }

        /// <summary>
        /// An account only counts as existing if both the name matches and HostType is Normal. A
        /// same-named account of another host type leads to a second account being added.
        /// </summary>
        internal void AddAccountIfNotExist(string name, string password,
            string description)
        {
            DbSet<Account> accountSet = this.Context.Set<Account>();
            Account account = accountSet.SingleOrDefault(
                obj => obj.Name.Equals(name) &&
                obj.HostType == AccountType.Normal);
            if (account == null)
            {
                account = new Account(name, password);
                account.Email = null;
                account.Description = description;
                accountSet.Add(account);
            }
        }

        /// <summary>
        /// Any category with db_tree_left equal to 1 counts as the root. If one exists, the given
        /// name and Guid are ignored, even if they differ from it.
        /// </summary>
        internal void AddRootCategoryIfNotExist(string rootName, Guid rootGuid)
        {
            bool exist = this.Context.Set<ContactCategory>().Any(
                obj => obj.db_tree_left == 1);
            if (exist)
            {
                return;
            }

            CategoryRepository catRepo = new CategoryRepository(this.Context);
            ContactCategory newRootCat = new ContactCategory(
                rootName, rootGuid);
            catRepo.InsertTo(null, newRootCat);
        }
    }
    #endregion

    /// <summary>
    /// Repository for WCCSystemLog rows. Add and Delete only change the context, while the Log_
    /// methods, except Log_PostActionEvent, save immediately.
    /// </summary>
    public class SystemLogRepository : Repository<WCCSystemLog>
    {
        #region Private routine

        /// <summary>
        /// Log_LoginFailed uses this name when it is given a null or empty account name.
        /// </summary>
        internal const string ACCOUNT_NAME_UNKNOWN = "Unknown Account";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One static instance shared by all repositories, used only for the 1-in-1000 purge draw
        /// in CheckAndCleanOld.
        /// </summary>
        private static Random _random = new Random();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates and owns a new WCCDbContext.
        /// </summary>
        public SystemLogRepository() : this(new WCCDbContext()) { }

        public SystemLogRepository(DbContext context) : base(context) { }

        #endregion

        #region Manage exposed the level system log

        /// <summary>
        /// Only stages the row; nothing reaches the database until SaveChanges is called.
        /// </summary>
        public RetCode Add(WCCSystemLog sysLog)
        {
            if (sysLog == null)
                return RetCode.ErrorInvalidParameter;

            this.Context.Set<WCCSystemLog>().Add(sysLog);
            return RetCode.True;
        }

        public IQueryable<WCCSystemLog> GetAll()
        {
            return this.Set.AsQueryable<WCCSystemLog>();
        }

        public WCCSystemLog GetById(Int64 Id)
        {
            return this.Set.Find(Id);
        }

        public IQueryable<WCCSystemLog> GetByAccount(Guid accountGuid)
        {
            return this.GetAll().Where(obj => obj.AccountGuid.Equals(accountGuid));
        }

        /// <summary>
        /// Both bounds are inclusive. The query is deferred and runs when enumerated.
        /// </summary>
        public IQueryable<WCCSystemLog> GetByDateTime(DateTime fromUTC, DateTime toUTC)
        {
            return this.GetAll().Where(obj =>
                obj.ActionTimeUTC >= fromUTC && obj.ActionTimeUTC <= toUTC);
        }

        /// <summary>
        /// Queries Set directly, which is the same source GetAll wraps.
        /// </summary>
        public IQueryable<WCCSystemLog> GetByAction(WCCSysLogActionType type)
        {
            return this.Set.Where(obj => obj.ActionType == type);
        }

        private IQueryable<WCCSystemLog> FilterAccountName(
            IQueryable<WCCSystemLog> original,
            string accountName)
        {
            if (!string.IsNullOrEmpty(accountName))
            {
                // Both sides are lowered so the case-insensitive match translates to SQL.
                return original.Where(obj => obj.AccountName.ToLower() ==
                    accountName.ToLower());
            }
            return original;
        }

        private IQueryable<WCCSystemLog> FilterActionType(
            IQueryable<WCCSystemLog> original,
            WCCSysLogActionType? actType)
        {
            // A null action type and WCCSysLogActionType.All both mean no filtering.
            if (!actType.HasValue || 
                (actType == WCCSysLogActionType.All))
            {
                return original;
            }
            return original.Where(obj => obj.ActionType == actType);
        }

        private IQueryable<WCCSystemLog> FilterDateTime(
            IQueryable<WCCSystemLog> original,
            DateTime? from, DateTime? to)
        {
            // Filters only when both bounds are present; a single bound is ignored. Both ends are
            // inclusive.
            if (!from.HasValue || !to.HasValue)
            {
                return original;
            }

            return original.Where(
                obj => obj.ActionTimeUTC >= from &&
                    obj.ActionTimeUTC <= to);            
        }

        /// <summary>
        /// A null query returns null, not an empty query. Results come back newest first; the Where
        /// filters added after OrderByDescending keep that order. Example: AccountName "Admin" with
        /// no dates gives every row named "admin" in any case, newest first.
        /// </summary>
        public IQueryable<WCCSystemLog> ComplexQuery(
            WCSystemLogQuery query)
        {
            if (query == null)
                return null;

            IQueryable<WCCSystemLog> retQuery = this.GetAll();
            retQuery = retQuery.OrderByDescending(o => o.ActionTimeUTC);
            retQuery = FilterAccountName(retQuery, query.AccountName);
            retQuery = FilterActionType(retQuery, query.ActionType);
            retQuery = FilterDateTime(retQuery, query.FromUTC, query.ToUTC);

            return retQuery;
        }

        /// <summary>
        /// Only sysLog.Id is used, so an instance not tracked by this context still works; the
        /// removal waits for SaveChanges.
        /// </summary>
        public RetCode Delete(WCCSystemLog sysLog)
        {
            if (sysLog == null)
                return RetCode.ErrorInvalidParameter;

            WCCSystemLog sysLog_Del = this.Set.Find(sysLog.Id);
            if (sysLog_Del == null)
                return RetCode.ErrorDataNotFound;

            this.Set.Remove(sysLog_Del);
            return RetCode.True;
        }

        public RetCode Delete(Int64 id)
        {
            WCCSystemLog sysLog_Del = this.Set.Find(id);
            if (sysLog_Del == null)
                return RetCode.ErrorDataNotFound;

            this.Set.Remove(sysLog_Del);
            return RetCode.True;
        }

        /// <summary>
        /// Deletes log rows older than the configured keep duration and records when it ran.
        /// </summary>
        private void CheckAndCleanOld()
        {
            DbInfoRepository dbInfoRepo = new DbInfoRepository(this.Context);

            // Truncating to the date makes the check below count whole days.
            DateTime latestClean = dbInfoRepo.SystemLogLatestCleanTime.Date;
            int cleanCheckDays = dbInfoRepo.SystemLogCleanCheckDuration;

            // Skips the purge unless the last clean is more than cleanCheckDays days old, or a
            // 1-in-1000 draw (Next(0,1000) returns 0) forces it anyway. Example: cleanCheckDays 7,
            // last clean 3 days ago, purge runs only on a draw of 0.
            if (((DateTime.UtcNow.Date - latestClean).TotalDays <= cleanCheckDays) &&
                (_random.Next(0, 1000) >= 1))
            {
                return;
            }

            // Just go ahead, this is no critical!
            int keepDays = dbInfoRepo.SystemLogKeepDuration;
            // cleanTime keeps the current time of day. With keepDays 30 at 12:00 UTC, rows before
            // 12:00 thirty days ago are deleted.
            DateTime cleanTime = DateTime.UtcNow.AddDays(-1 * keepDays);

            try
            { 
                // Builds the WHERE clause from the mapped column name of ActionTimeUTC. cleanTime
                // is passed as the {0} argument.
                TTSqlHelper<WCCSystemLog> sqlHelper = new TTSqlHelper<WCCSystemLog>(this.Context);
                string columnName = sqlHelper.ColumnNameOf<DateTime>(x => x.ActionTimeUTC);
                sqlHelper.Delete("WHERE " + columnName + " < {0}", cleanTime);

                // The clean time is only advanced after the delete succeeds. This is the context's
                // own SaveChanges, so it runs without the transaction scope of the override below.
                dbInfoRepo.SystemLogLatestCleanTime = DateTime.UtcNow.Date;
                this.Context.SaveChanges();
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so Log_Login still writes its row. The latest
                // clean time stays old, so later logins keep attempting the purge.
                log.Error("Failed to clean old session data.", e);
            }
        }
        #endregion

        #region Exposed method to log system activity

        /// <summary>
        /// Required joins an ambient transaction if one exists, or else starts a ReadCommitted one
        /// with a one-minute timeout. If base.SaveChanges throws, Complete is skipped and disposing
        /// the scope rolls the save back.
        /// </summary>
        public override int SaveChanges()
        {
            TransactionOptions option = new TransactionOptions();
            option.IsolationLevel = IsolationLevel.ReadCommitted;
            option.Timeout = new TimeSpan(0, 1, 0);

            using (var trans = new TransactionScope(
                    TransactionScopeOption.Required,
                    option))
            {
                int saveResult = base.SaveChanges();
                trans.Complete();

                return saveResult;
            }
        }

        /// <summary>
        /// Records the failure and saves at once. No purge check runs here.
        /// </summary>
        public void Log_LoginFailed(Guid accountGuid, string accountName,
            string description)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                accountName = ACCOUNT_NAME_UNKNOWN;
            }

            WCCSystemLog newLog = new WCCSystemLog()
            {
                AccountGuid = accountGuid,
                AccountName = accountName,
                ActionType = WCCSysLogActionType.Login,
                TargetGuidType = WCCSysLogTargetType.Account,
                ActionResult = false,
                Description = description,
            };
            this.Add(newLog);
            this.SaveChanges();
        }

        /// <summary>
        /// customAction runs before saving and may overwrite any field set above. The order is
        /// purge check, then stage the row, then save.
        /// </summary>
        public void Log_Login(Guid accountGuid, string accountName, Action<WCCSystemLog> customAction = null)
        {
            WCCSystemLog newLog = new WCCSystemLog()
            {
                AccountGuid = accountGuid,
                AccountName = accountName,
                ActionType = WCCSysLogActionType.Login,
                TargetGuidType = WCCSysLogTargetType.Account,
                ActionResult = true,
                Description = "Success to log in.",
            };

            if (customAction != null)
            {
                customAction(newLog);
            }

            this.CheckAndCleanOld();
            this.Add(newLog);
            this.SaveChanges();
        }

        public void Log_Logout(Guid accountGuid, string accountName, Action<WCCSystemLog> customAction = null)
        {
            // With no account name nothing is logged, unlike Log_LoginFailed, which substitutes
            // ACCOUNT_NAME_UNKNOWN.
            if (string.IsNullOrEmpty(accountName))
            {
                return;
            }

            WCCSystemLog newLog = new WCCSystemLog()
            {
                AccountGuid = accountGuid,
                AccountName = accountName,
                ActionType = WCCSysLogActionType.Logout,
                TargetGuidType = WCCSysLogTargetType.Account,
                ActionResult = true,
                Description = "Log out",
            };

            if (customAction != null)
            {
                customAction(newLog);
            }

            this.Add(newLog);
            this.SaveChanges();
        }

        /// <summary>
        /// args must not be null. The row is added to Set without the null check in Add and without
        /// saving, so it is written with the caller's next SaveChanges.
        /// </summary>
        public void Log_PostActionEvent(string accountName, Guid accountGuid, PostActionEventArgs args)
        {
            WCCSystemLog newLog = new WCCSystemLog()
            {
                AccountGuid = accountGuid,
                AccountName = accountName,
                ActionType = args.ActionType,
                ActionResult = args.ActionResult,
                CategoryDestination = args.CategoryDestination,
                CategorySource = args.CategorySource,
                Description = args.Description,
                TargetGuid = args.TargetGuid,
                TargetGuidType = args.TargetType
            };
            this.Set.Add(newLog);
        }
        #endregion
    }
}
