using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Linq;
using TTCustomSessionStore.Models;

namespace TTCustomSessionStore
{
    /// <summary>
    /// A session kept in the session database under its id (the API key): values by key, and an
    /// expiry that each check moves on by Timeout. Changes are written by SaveChanges.
    /// </summary>
    public class TTSessionStore : IDisposable
    {
        private static readonly TimeSpan kTimeout = TimeSpan.FromMinutes(20);

        private bool _expiryChanged;

        public string SessionId { get; private set; }

        public TimeSpan Timeout { get { return kTimeout; } }

        public DateTime ExpireDateTimeUTC { get; private set; }

        public TTSession Session { get; private set; }

        public static string GenerateApiKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Opens the session of the key; an empty key gets a new id, and an id not yet stored
        /// starts a new session.
        /// </summary>
        public TTSessionStore(string apiKey)
        {
            SessionId = string.IsNullOrEmpty(apiKey) ? GenerateApiKey() : apiKey;
            Session = new TTSession();
            using (var db = new TTSessionDbContext())
            {
                var record = db.SessionSet.Find(SessionId);
                if (record == null)
                {
                    ExpireDateTimeUTC = DateTime.UtcNow.Add(Timeout);
                    _expiryChanged = true;
                    return;
                }
                ExpireDateTimeUTC = record.ExpireDateTimeUTC;
                foreach (var value in db.SessionValueSet.Where(v => v.SessionId == SessionId))
                {
                    Session.Values[value.Key] = value.Value;
                }
            }
        }

        /// <summary>An expired session loses its values; either way the expiry moves on by Timeout.</summary>
        public void CheckTimeout()
        {
            if (DateTime.UtcNow > ExpireDateTimeUTC)
            {
                Session.RemoveAll();
            }
            ExpireDateTimeUTC = DateTime.UtcNow.Add(Timeout);
            _expiryChanged = true;
        }

        public void RemoveKey(string key)
        {
            Session.Remove(key);
        }

        /// <summary>Drops every value and lets the session expire.</summary>
        public void Clear()
        {
            Session.RemoveAll();
            ExpireDateTimeUTC = DateTime.UtcNow;
            _expiryChanged = true;
        }

        /// <summary>
        /// Writes the expiry and the changed keys; tries again up to retryCount times when another
        /// writer of the same session got in between. Returns the number of rows written.
        /// </summary>
        public int SaveChanges(int retryCount)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return Write();
                }
                catch (DbUpdateException)
                {
                    if (attempt >= retryCount) throw;
                }
            }
        }

        private int Write()
        {
            if (!_expiryChanged && Session.ChangedKeys.Count == 0) return 0;
            using (var db = new TTSessionDbContext())
            {
                var record = db.SessionSet.Find(SessionId);
                if (record == null)
                {
                    record = new TTSessionRecord { SessionId = SessionId, CreatedTimeUTC = DateTime.UtcNow };
                    db.SessionSet.Add(record);
                }
                record.ExpireDateTimeUTC = ExpireDateTimeUTC;
                foreach (var key in Session.ChangedKeys)
                {
                    var row = db.SessionValueSet.Find(SessionId, key);
                    string json;
                    if (!Session.Values.TryGetValue(key, out json))
                    {
                        if (row != null) db.SessionValueSet.Remove(row);
                        continue;
                    }
                    if (row == null)
                    {
                        row = new TTSessionValue { SessionId = SessionId, Key = key };
                        db.SessionValueSet.Add(row);
                    }
                    row.Value = json;
                }
                int count = db.SaveChanges();
                Session.ChangedKeys.Clear();
                _expiryChanged = false;
                return count;
            }
        }

        /// <summary>Deletes the sessions whose expiry has passed, with their values.</summary>
        public static void ClearOldSession(DbConnection dbConn)
        {
            using (var db = new TTSessionDbContext(dbConn, true))
            {
                DateTime now = DateTime.UtcNow;
                var old = db.SessionSet.Where(s => s.ExpireDateTimeUTC < now).ToList();
                var oldIds = old.Select(s => s.SessionId).ToList();
                db.SessionValueSet.RemoveRange(db.SessionValueSet.Where(v => oldIds.Contains(v.SessionId)));
                db.SessionSet.RemoveRange(old);
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
        }
    }
}
