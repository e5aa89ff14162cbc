/*
 * Wraps a TTSessionStore keyed by an API key so Web API code can read, write and remove typed
 * session values. Each constructor creates the store, from a given key or from the "ApiKeyWS"
 * request item, and exposes the store's SessionId as ApiKey. When an HTTP context exists, a
 * request-completed callback saves pending changes unless the wrapper has been disposed. Dispose
 * also saves, then releases and nulls the store.
 */
using log4net;
using System;
using System.Reflection;
using System.Web;
using TTCustomSessionStore;
using Newtonsoft.Json;
using TTCustomSessionStore.Models;

namespace WCWebService.Sessions
{
    public class WebApiSession : ISession, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TTSessionStore _sessionStore = null;
        protected bool _isDisposed = false;

        public TTSessionStore GetStore()
        {
            return _sessionStore;
        }

        public double TimeoutSeconds
        {
            get
            {
                // Once Dispose has nulled the store, this property and ExpireTimeUTC throw
                // ArgumentNullException instead of failing on a null reference.
                if (_sessionStore == null)
                    throw new ArgumentNullException("No session store.");
                return _sessionStore.Timeout.TotalSeconds;
            }
        }

        public DateTime ExpireTimeUTC
        {
            get
            {
                if (_sessionStore == null)
                    throw new ArgumentNullException("No session store.");
                return _sessionStore.ExpireDateTimeUTC;
            }
        }

        public WebApiSession(string apiKey)
        {
            _sessionStore = new TTSessionStore(apiKey);
            ApiKey = _sessionStore.SessionId;

            if (HttpContext.Current != null)
            {
                HttpContext.Current.OnRequestCompleted((context) =>
                {
                    // The callback runs after the request ends, and the flag skips it once Dispose
                    // has already saved and released the store.
                    if (!_isDisposed)
                        _sessionStore.SaveChanges(10);
                });
            }
        }

        public WebApiSession()
        {
            string apiKey = string.Empty;
            bool isContext = false;
            if (HttpContext.Current != null)
            {
                // The key is null when the item is missing or not a string, and stays empty when
                // there is no current request.
                apiKey = HttpContext.Current.Items["ApiKeyWS"] as string;
                isContext = true;
            }

            _sessionStore = new TTSessionStore(apiKey);
            ApiKey = _sessionStore.SessionId;

            if (isContext)
            {
                HttpContext.Current.OnRequestCompleted((context) =>
                {
                    if (!_isDisposed)
                        _sessionStore.SaveChanges(10);
                });
            }

            // Only the first four characters are logged, so "abcdef123" logs "abcd****", while a
            // null, empty or four-character key logs just "****".
            log.Info("Current ApiKey: " + (string.IsNullOrEmpty(ApiKey) || ApiKey.Length <= 4 ? "****" : ApiKey.Substring(0, 4) + "****"));
        }

        public string ApiKey
        {
            get;
            private set;
        }
        
        public virtual void Clear()
        {
            // make session object be expired for next access.
            _sessionStore.Clear();
            _sessionStore.SaveChanges(10);
        }

        public virtual void Remove(string key)
        {
            _sessionStore.RemoveKey(key);
        }

        public virtual T Get<T>(string key)
        {
            // Get and Set check the timeout before touching Session, but ContainsKey does not.
            _sessionStore.CheckTimeout();
            var session = _sessionStore.Session;
            return session.Load<T>(key);
        }

        public virtual void Set<T>(string key, T value)
        {
            _sessionStore.CheckTimeout();
            var session = _sessionStore.Session;
            session.Save<T>(key, value);
        }

        public virtual bool ContainsKey(string key)
        {
            var session = _sessionStore.Session;
            return session.IsExistKey(key);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Returns early when called with false, so only the public Dispose saves and releases
            // the store.
            if (!disposing)
                return;

            // A repeated Dispose returns here, because the store is already null.
            if (_isDisposed)
                return;

            // Saving must come before disposing because the store reference is cleared right
            // after.
            _sessionStore.SaveChanges(10);
            _sessionStore.Dispose();
            _sessionStore = null;

            _isDisposed = true;
        }

        public virtual bool SaveChanges()
        {
            var changeCount = _sessionStore.SaveChanges(10);
            // Returns true for any nonzero change count reported by the store.
            return changeCount != 0;
        }
    }
}
