/*
 * Session forwards every operation to an inner ISession. By default that is a WebApiSession
 * created with or without an API key; otherwise it is one supplied by the caller. ClientApiSession
 * adds typed access to the set of issued access-token Guids, stored under a fixed key.
 */
using System;
using System.Web;
using System.Collections.Generic;

namespace DorsaNo.Sessions
{
    public class Session : ISession
    {
        protected ISession _main;

        public Session()
        {
            _main = new Sessions.WebApiSession();
        }

        public Session(string apiKey)
        {
            _main = new Sessions.WebApiSession(apiKey);
        }
        public Session(ISession obj)
        {
            _main = obj;
        }
        
        /// <summary>
        /// Clears the entire backing store of the inner session.
        /// </summary>
        public void Clear()
        {
            _main.GetStore().Clear();
        }
        public double TimeoutSeconds
        {
            get
            {
                return _main.GetStore().Timeout.TotalSeconds;
            }
        }

        public DateTime ExpireTimeUTC
        {
            get
            { 
                return _main.GetStore().ExpireDateTimeUTC;
            }
        }

        public virtual void Set<T>(string key, T value)
        {
            _main.Set<T>(key, value);
        }
        public virtual T Get<T>(string key = "")
        {
            return _main.Get<T>(key);
        }
        public virtual void Remove(string key)
        {
            _main.Remove(key);
        }
        public virtual bool ContainsKey(string key)
        {
            return _main.ContainsKey(key);
        }
        public virtual TTCustomSessionStore.TTSessionStore GetStore()
        {
            return _main.GetStore();
        }

        public bool SaveChanges()
        {
            return _main.SaveChanges();
        }
    }

    public class ClientApiSession : Session
    {
        const string Key_AccessTokenGuid = "CAS_AccessTokenGuid";

        /// <summary>
        /// Reading gives a new empty set when nothing is stored, and that set is not saved. Callers
        /// must assign the changed set back through the setter, as DMToken does.
        /// </summary>
        public HashSet<Guid> AccessTokenGuid
        {
            get
            {
                var hashset = this.Get<HashSet<Guid>>(Key_AccessTokenGuid);
                if (hashset == null)
                    return new HashSet<Guid>();
                else
                    return hashset;
            }
            set
            {
                this.Set<HashSet<Guid>>(Key_AccessTokenGuid, value);
            }
        }
    }
}
