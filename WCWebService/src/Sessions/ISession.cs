/*
 * Defines the contract every session class shares: typed key-value access, the backing
 * TTSessionStore, its expiry time and an explicit save.
 */
using System;
using TTCustomSessionStore;

namespace WCWebService.Sessions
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
