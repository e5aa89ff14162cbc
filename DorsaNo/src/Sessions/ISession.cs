/*
 * Contract for a key-value session: typed access by key, its backing store, expiry time and an
 * explicit save.
 */
using System;
using TTCustomSessionStore;

namespace DorsaNo.Sessions
{
    public interface ISession
    {
        void Set<T>(string key, T value);
        T Get<T>(string key);
        void Remove(string key);
        bool ContainsKey(string key);

        TTSessionStore GetStore();
        DateTime ExpireTimeUTC { get; }

        bool SaveChanges();
    }
}
