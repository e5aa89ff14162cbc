/*
 * Stores database-wide settings as key/value DbInfo rows and exposes them as typed properties.
 * Reads go through GetValue, which looks up one key and falls back to a default the caller
 * supplies. Writes go through SetValue or SetSecureValue, which create a missing row and save at
 * once unless BeginUpdate has turned instant saving off; EndUpdate turns it back on. The SMTP
 * configuration and the stored registration text use the secure getter and setter of DbInfo.
 * Beyond plain settings, the class runs a lock-guarded runtime upgrade, asks the server for the
 * database size, and caches an administrator summary for ten minutes under its own key.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using WCDatabase.Models;
using WCUtilSDK;
using WCRegModule;
using WCRegModule.RegInfo;
using System.Transactions;
using WCDatabase.DataModels;

namespace WCDatabase.Repository
{
    /// <summary>
    /// 包含了对DbInfo对象的所有查询和修改操作的类。
    /// </summary>
    public class DbInfoRepository : Repository<DbInfo>
    {
        /// <summary>
        /// The parameterless form creates and uses its own WCCDbContext.
        /// </summary>
        public DbInfoRepository() : this(new WCCDbContext())
        {
        }

        /// <summary>
        /// While true, each SetValue or SetSecureValue saves at once; BeginUpdate clears it so that
        /// several writes can go out in one later save.
        /// </summary>
        bool _save_instantly = true;
        public DbInfoRepository(DbContext context) : base(context)
        {
        }

        #region 实体成员函数
        /// <summary>
        /// Adds a row without checking for an existing key and without saving. Every lookup here
        /// uses SingleOrDefault, which throws when two rows share a key, so this is only for keys
        /// not yet stored.
        /// </summary>
        internal void AddValue<T>(string key, T value)
        {
            NewValue(key, value);
        }

        private DbInfo NewValue<T>(string key, T value)
        {
            DbInfo ret = new DbInfo();
            ret.Key = key;
            ret.SetValue(value);
            // The row is attached to the set but not saved; a later SaveChanges by the caller
            // writes it.
            Set.Add(ret);

            //最终共用的保存操作会保存这一项内容。
            return ret;
        }

        /// <summary>
        /// A read never creates a row. A missing key yields a detached DbInfo holding the default,
        /// so the default goes through the same GetValue&lt;T&gt; conversion as stored data and
        /// nothing is written.
        /// </summary>
        private T GetValue<T>(string key, T value = default(T))
        {
            DbInfo record = Set.Where(obj => obj.Key.Equals(key)).
                               SingleOrDefault();
            if (record == null)
            {
                record = new DbInfo();
                record.Key = key;
                record.SetValue(value);
            }

            return record.GetValue<T>();
        }
        #endregion

        /// <summary>
        /// Follows the same create-if-missing and instant-save rule as SetValue. A new row is added
        /// empty and then filled by SecureSetValue.
        /// </summary>
        private void SetSecureValue<T>(string key, T value)
        {
            DbInfo record = Set.Where(obj => obj.Key.Equals(key)).
                               SingleOrDefault();
            if (record == null)
            {
                record = new DbInfo();
                record.Key = key;
                Set.Add(record);
            }

            record.SecureSetValue<T>(value);

            if (_save_instantly)
            {
                Context.SaveChanges();
            }
        }

        private T GetSecureValue<T>(string key)
        {
            DbInfo record = Set.Where(obj => obj.Key.Equals(key)).
                               SingleOrDefault();

            // A missing key gives default(T), which is null for SMTPConfigure and for the
            // registration string; there is no fallback parameter.
            if (record == null)
            {
                return default(T);
            }

            return record.SecureGetValue<T>();
        }

        //ReadCommited会保证UNREPEATABLE READ的问题产生
        public override int SaveChanges()
        {
            // Only calls through this override use ReadCommitted. SetValue, SetSecureValue and
            // ResetToDefaultValues call Context.SaveChanges directly instead.
            return base.SaveChanges(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// 设置或者创建值
        /// </summary>
        /// <typeparam name="T">设置的值类型</typeparam>
        /// <param name="key">要设置的key</param>
        /// <param name="value">要设置的key对应的新值</param>
        private void SetValue<T>(string key, T value)
        {
            DbInfo record = Set.Where(obj => obj.Key.Equals(key)).
                               SingleOrDefault();
            if (record == null)
            {
                // NewValue has already stored the value in the new row; the assignment below then
                // runs the same way for new and existing rows.
                record = NewValue(key, value);
            }

            record.SetValue(value);

            // With instant saving off, the change stays tracked in the context until someone
            // saves.
            if (_save_instantly)
            {
                Context.SaveChanges();
            }
        }

        internal void BeginUpdate()
        {
            _save_instantly = false;
        }

        /// <summary>
        /// This only restores instant saving; writes staged since BeginUpdate stay pending until
        /// the next SaveChanges.
        /// </summary>
        internal void EndUpdate()
        {
            _save_instantly = true;
        }

        private Guid GetDBServerGuid()
        {
            return GetValue("db_server_guid", Guid.Empty);
        }

        //服务器Guid
        public Guid DBServerGuid
        {
            get
            {
                return GetDBServerGuid();
            }
        }

        //数据库创建的时间戳
        public DateTime DBCreateTimestamp
        {
            get
            {
                return GetValue("db_timestamp", DateTime.MinValue);
            }
        }

        //数据库格式的版本号
        public string DBVersion
        {
            get
            {
                // With major 2, minor 1 and SI 5 this gives "2.1.5"; with none of the three keys
                // stored it gives "0.0.0".
                string dbVerString = string.Format("{0}.{1}.{2}", this.DBMajorVersion, this.DBMinorVersion, this.DBSIVersion);
                return dbVerString;
            }
        }

        public int DBMajorVersion
        {
            get
            {
                return GetValue("db_major_version", 0);
            }
        }

        public int DBMinorVersion
        {
            get
            {
                return GetValue("db_minor_version", 0);
            }
        }

        public int DBSIVersion
        {
            get
            {
                return GetValue("db_si_version", 0);
            }
        }

        public int ContactQueryAidType
        {
            get { return GetValue<int>("db_contact_query_aid_type", 0); }
        }

        //客户端版本号
        public string ProductVersion
        {
            get
            {
                return GetValue("db_product_version", null as string);
            }
        }

        public int MyFavoriteContactMaxCount
        {
            get
            {
                return GetValue<int>("db_favorite_contact_max_count", 0);
            }
        }

        public int MyFavoriteCategoryMaxCount
        {
            get
            {
                return GetValue<int>("db_favorite_category_max_count", 0);
            }
        }

        public int CustomFieldMaxCount
        {
            get
            {
                return GetValue<int>("db_custom_field_max_count", 0);
            }
        }

        public int SystemLogKeepDuration
        {
            // With no explicit default, a missing key reads as 0, and the setter saves at once
            // while instant saving is on.
            get { return GetValue<int>("db_system_log_keep_duration"); }
            set { SetValue("db_system_log_keep_duration", value); }
        }

        public DateTime SystemLogLatestCleanTime
        {
            get { return GetValue("db_system_log_latest_clean_timestamp", DateTime.MinValue); }
            set { SetValue("db_system_log_latest_clean_timestamp", value); }
        }

        public int SystemLogCleanCheckDuration
        {
            get { return GetValue<int>("db_system_log_clean_check_duration"); }
            set { SetValue("db_system_log_clean_check_duration", value); }
        }

        public DateTime LastModifiedTimeUTC_CustomField
        {
            get
            {
                return GetValue("db_custom_field_last_modified_time", DateTime.MinValue);
            }
            set
            {
                SetValue("db_custom_field_last_modified_time", value);
            }
        }

        public DateTime LastModifiedTimeUTC_PublicCategory
        {
            get
            {
                return GetValue("db_public_category_last_modified_time", DateTime.MinValue);
            }
            set
            {
                SetValue("db_public_category_last_modified_time", value);
            }
        }

        public DateTime LastModifiedTimeUTC_Permission
        {
            get
            {
                return GetValue("db_permission_last_modified_time", DateTime.MinValue);
            }
            set
            {
                SetValue("db_permission_last_modified_time", value);
            }
        }

        public long RuntimeCheckVersion
        {
            // A missing key reads as 0, so any positive newVersion passed to
            // TryUpgradeRuntimeCheckVersion counts as newer.
            get { return GetValue<long>("db_runtime_check_version"); }
            set { SetValue("db_runtime_check_version", value); }
        }

        /// <summary>
        /// 尝试升级“RuntimeCheckVersion”到 "最新的值“
        /// </summary>
        /// <param name="newVersion">要设置的版本号</param>
        /// <param name="upgrade">升级操作</param>
        /// <param name="timeout">尝试超时的时间</param>
        public void TryUpgradeRuntimeCheckVersion(long newVersion, Action upgrade, int timeout = 5)
        {
            // The first check takes no lock, so a caller whose version is not above the stored one
            // returns without touching the lock table.
            var ver = RuntimeCheckVersion;
            if(newVersion > ver)
            {
                LockRepository repoLock = new LockRepository(Context);
                WCLock wclock;
                // If the named lock is not obtained within timeout, the method returns without
                // upgrading and without reporting this to the caller.
                bool gotlock = repoLock.TryGetLock("upgrade_runtime_check_version", timeout, out wclock);
                if (gotlock)
                {
                    DbInfo record = Set.Where(obj => obj.Key.Equals("db_runtime_check_version")).
                                       SingleOrDefault();
                    if (record != null)
                    {
                        // The earlier read left this row tracked by the context, and a later query
                        // returns the tracked copy without refreshing its values. Reload pulls
                        // whatever another process wrote while this one waited for the lock.
                        Context.Entry(record).Reload();
                    }
                    // Example: stored 3, newVersion 5. If another process has meanwhile written 5,
                    // the reloaded value makes 5 > 5 false, so the upgrade action runs only once
                    // across processes.
                    if (newVersion > RuntimeCheckVersion)
                    {
                        if (upgrade != null)
                        {
                            upgrade();
                        }
                        // The new version is written after the upgrade action returns, and it is
                        // saved at once if instant saving is on.
                        RuntimeCheckVersion = newVersion;
                    }
                    repoLock.ReleaseLock(wclock);
                }
            }
        }

        public DataModels.DbInfo.GlobalClientConfigure ClientConfigure
        {
            get
            {
                // The fallback is a new GlobalClientConfigure, so callers get a default object
                // rather than null when the key is missing.
                return GetValue("db_client_time_interval_configure", new DataModels.DbInfo.GlobalClientConfigure());
            }

            set
            {
                SetValue("db_client_time_interval_configure", value);
            }
        }

        public DataModels.DbInfo.SMTPConfigure SMTPConfigure
        {
            get
            {
                return GetSecureValue<DataModels.DbInfo.SMTPConfigure>("db_smtp_configuration");
            }

            set
            {
                SetSecureValue("db_smtp_configuration", value);
            }
        }

        public string QueryDatabaseUsage()
        {
            // Uses the context's own connection, opening it before the call and closing it
            // afterwards.
            var conn = Context.Database.Connection;
            System.Data.Common.DbCommand cmd = new SqlCommand();
            string strRet = string.Empty;
            cmd.CommandText = "sp_spaceused";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Connection = conn;

            conn.Open();
            System.Data.Common.DbDataReader rd = cmd.ExecuteReader();
            // Only the database_size column of the first row of the first result set is read; if
            // there are no rows the result stays the empty string.
            if (rd.HasRows && rd.Read())
            {
                strRet = rd["database_size"].ToString();
            }
            conn.Close();

            return strRet;
        }
    
        /// <summary>
        /// 重置客户端配置为默认值
        /// </summary>
        public void ResetToDefaultValues(bool save = true)
        {
            // The setter already saves when instant saving is on. The extra save matters after
            // BeginUpdate, when the setter only stages the change.
            ClientConfigure = new DataModels.DbInfo.GlobalClientConfigure();
            if (save)
            {
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// 获取活动目录导入任务的令牌，该令牌可以用于取消正在运行的导入任务
        /// </summary>
        public string ADImportTaskToken
        {
            get { return GetValue<string>("db_ad_import_task_token", null); }
            set { SetValue("db_ad_import_task_token", value); }
        }

        public DataModels.WCCServerInfo QueryAdminInformation(bool forceUpdate = false)
        {
            var nfo = GetValue("db_latest_system_info", null as DataModels.WCCServerInfo);

            if (nfo == null)
            {
                // SqlDateTime.MinValue lies far before any "now minus ten minutes", so a missing
                // cache always triggers the refresh below.
                nfo = new DataModels.WCCServerInfo { QueryTimestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value };
            }

            var now = DateTime.UtcNow;

            // Example: a summary stored 4 minutes ago is returned as it is. One stored 11 minutes
            // ago is older than now minus 10 minutes, so it is rebuilt.
            if (forceUpdate || nfo.QueryTimestamp < now.AddMinutes(-10))
            {
                // The summary is written back only at the end, so if anything below throws, the
                // stored summary stays unchanged.
                nfo.QueryTimestamp = now;
                var reginfo = RegInfoChooser.SelectRegInfo();
                if(reginfo == null)
                {
                    throw new Exception("The server is not registered.");
                }

                nfo.ServerFromTimeUTC = reginfo.ExpireTimeS;
                nfo.ServerToTimeUTC = reginfo.ExpireTimeE;
                bool unlimited;
                long limit = reginfo.GetAccountLimit(out unlimited);
                // An unlimited registration stores a null limit rather than the number
                // GetAccountLimit returns.
                if (unlimited)
                {
                    nfo.AccountLimit = null;
                }
                else
                {
                    nfo.AccountLimit = limit;
                }
                nfo.AccountUsed = Context.Set<Account>().Count() - 1;   //AccountUsed不能将超管也算上
                nfo.AccountDisabled = Context.Set<Account>().Where(o => o.IsDisabled == true).Count();

                // The week window is the last seven days. The month window goes back one calendar
                // month through AddMonths, so its length in days varies.
                var weekDT = now.AddDays(-7);
                var monthDT = now.AddMonths(-1);

                nfo.CategoryCountTotal = Context.Set<ContactCategory>().Where(o => o.IsDeleted == false).Count();
                nfo.CategoryCountThisMonth = Context.Set<ContactCategory>().Where(o => o.IsDeleted == false && o.CreatedTimeUTC >= monthDT).Count();
                nfo.CategoryCountThisWeek = Context.Set<ContactCategory>().Where(o => o.IsDeleted == false && o.CreatedTimeUTC >= weekDT).Count();

                nfo.ContactCountTotal = Context.Set<Contact>().Where(o => o.IsDelete == false).Count();
                nfo.ContactCountThisMonth = Context.Set<Contact>().Where(o => o.IsDelete == false && o.CreatedTimeUTC >= monthDT).Count();
                nfo.ContactCountThisWeek = Context.Set<Contact>().Where(o => o.IsDelete == false && o.CreatedTimeUTC >= weekDT).Count();
                nfo.ContactCountRecycled = Context.Set<Contact>().Where(o => o.IsDelete == true).Count();
                nfo.DatabaseUsage = QueryDatabaseUsage();

                // Storing the rebuilt summary is what lets calls within the next ten minutes
                // return it without querying again.
                this.SetValue("db_latest_system_info", nfo);
            }

            return nfo;
        }

        /// <summary>
        /// 读取临时存储的Db注册文件信息
        /// </summary>
        public string RegDbInfoString
        {
            // Kept through the secure getter and setter; a missing key reads as null.
            get { return GetSecureValue<string>("db_temp_reg_info"); }
            set { SetSecureValue("db_temp_reg_info", value); }
        }

    }
}
