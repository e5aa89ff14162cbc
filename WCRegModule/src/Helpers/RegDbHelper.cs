/*
 * Stores typed values in the rm_reg_info key-value table through RegDbInfo's BSON helpers, and
 * uses one key to keep a version number that gates one-time upgrade steps.
 */
using System;
using WCRegModule.Model;
using System.Linq;

namespace WCRegModule.Helpers
{
    internal sealed class RegDbHelper
    {
        private static class KEY
        {
            public const string VERSION = "db_version";
        }

        private RegDbContext _db = null;

        public RegDbHelper(RegDbContext db)
        {
            _db = db;
        }

        private void SetValue<T>(string key, T val)
        {
            RegDbInfo dbInfo = _db.RegDbInfoSet.SingleOrDefault(obj => obj.Key.Equals(key));
            if (dbInfo == null)
            {
                dbInfo = new RegDbInfo();
                dbInfo.Key = key;
                _db.RegDbInfoSet.Add(dbInfo);
            }
            dbInfo.SetValue<T>(val);
            // Each write is saved immediately, so setting Version commits on its own.
            _db.SaveChanges();
        }

        private T GetValue<T>(string key)
        {
            RegDbInfo dbInfo = _db.RegDbInfoSet.SingleOrDefault(obj => obj.Key.Equals(key));
            if (dbInfo == null) return default(T);
            return dbInfo.GetValue<T>();
        }

        public long Version
        {
            get { return GetValue<long>(KEY.VERSION); }
            set { SetValue<long>(KEY.VERSION, value); }
        }

        public void TryUpgradeVersion(long version, Action upgrade)
        {
            // With no stored row Version reads 0, so any positive version runs upgrade. If upgrade
            // throws, Version is not raised and the step runs again on the next call.
            if (version > this.Version)
            {
                if (upgrade != null) upgrade();
                this.Version = version;
            }
        }
    }
}
