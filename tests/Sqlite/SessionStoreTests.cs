/*
 * Checks the session store on a fresh database. Values saved under a session id are read back by a
 * later store with that id, and removals persist. An expired session loses its values on
 * CheckTimeout, and ClearOldSession removes it together with its values.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using TTCustomSessionStore;
using TTCustomSessionStore.Models;
using Xunit;

namespace Tests.Sqlite
{
    [Collection("Database")]
    public class SessionStoreTests
    {
        [Fact]
        public void ValuesOutliveTheStoreThatSavedThem()
        {
            using (new DataFolder().Initialize<TTSessionDbContext>())
            {
                string id;
                // A null id makes the store create a new SessionId, which is kept for reopening.
                using (var store = new TTSessionStore(null))
                {
                    id = store.SessionId;
                    store.Session.Save("account", Guid.Empty);
                    store.Session.Save("name", "Ann");
                    // SaveChanges(3) reports 3 written entries: the two values plus one more.
                    Assert.Equal(2 + 1, store.SaveChanges(3));
                }
                using (var store = new TTSessionStore(id))
                {
                    Assert.Equal("Ann", store.Session.Load<string>("name"));
                    // A missing key loads as null.
                    Assert.Null(store.Session.Load<string>("missing"));
                    store.RemoveKey("name");
                    // The removal reaches the database only through SaveChanges.
                    store.SaveChanges(3);
                }
                using (var store = new TTSessionStore(id))
                {
                    Assert.False(store.Session.IsExistKey("name"));
                    Assert.True(store.Session.IsExistKey("account"));
                }
            }
        }

        [Fact]
        public void ExpiredSessionsLoseTheirValuesAndAreCleanedOut()
        {
            using (new DataFolder().Initialize<TTSessionDbContext>())
            {
                var live = new TTSessionStore("live");
                live.Session.Save("k", 1);
                live.CheckTimeout();
                live.SaveChanges(3);
                var old = new TTSessionStore("old");
                old.Session.Save("k", 1);
                old.SaveChanges(3);
                using (var db = new TTSessionDbContext())
                {
                    // The old session's expiry is set a minute in the past directly in the table,
                    // bypassing the store.
                    db.SessionSet.Find("old").ExpireDateTimeUTC = DateTime.UtcNow.AddMinutes(-1);
                    db.SaveChanges();
                }

                var reopened = new TTSessionStore("old");
                reopened.CheckTimeout();
                // After CheckTimeout the expired session no longer has its value.
                Assert.False(reopened.Session.IsExistKey("k"));

                // ClearOldSession takes a plain connection, built here from the SQLite provider
                // factory and the context's connection string.
                DbConnection conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["TTSessionDbContext"].ConnectionString;
                TTSessionStore.ClearOldSession(conn);
                using (var db = new TTSessionDbContext())
                {
                    Assert.Equal(new[] { "live" }, db.SessionSet.Select(s => s.SessionId).ToArray());
                    // Both the session table and the value table keep only the rows of "live".
                    Assert.Equal(new[] { "live" }, db.SessionValueSet.Select(v => v.SessionId).ToArray());
                }
            }
        }
    }
}
