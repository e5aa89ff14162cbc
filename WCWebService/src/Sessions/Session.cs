/*
 * Forms the base session class, which forwards every operation to an inner ISession. The
 * parameterless and apiKey constructors create a new WebApiSession. The ISession constructor wraps
 * an existing session, so several typed wrappers can share one underlying store. Get, Set, Remove,
 * ContainsKey and GetStore are virtual, so subclasses can intercept them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TTCustomSessionStore;
using TTCustomSessionStore.Models;

namespace WCWebService.Sessions
{
    public class Session : ISession
    {
        /// <summary>
        /// Holds the inner session that does the actual work; it is protected so subclasses can
        /// reach it.
        /// </summary>
        protected ISession _main;

        public Session()
        {
            _main = new WebApiSession();
        }

        public Session(string apiKey)
        {
            _main = new WebApiSession(apiKey);
        }

        public Session(ISession obj)
        {
            _main = obj;
        }

        /// <summary>
        /// Clears the store directly instead of going through WebApiSession.Clear, so no save
        /// happens here.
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

        /// <summary>
        /// Reads the store through _main, so it reflects whichever session is wrapped.
        /// </summary>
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

        public virtual T Get<T>(string key)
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

        public virtual TTSessionStore GetStore()
        {
            return _main.GetStore();
        }

        public bool SaveChanges()
        {
            return _main.SaveChanges();
        }
    }
}
