/*
 * Wraps a TTSessionStore keyed by an API key so Web API code can read and write typed session
 * values, and saves changes when each HTTP request ends. Each constructor creates the store and,
 * when an HttpContext exists, registers a request-completed callback that saves unless the wrapper
 * has been disposed. Get and Set check the store's timeout before touching the session. Dispose
 * saves once more, disposes the store and nulls it, after which the timeout and expiry properties
 * throw ArgumentNullException.
 */
using log4net;
using System;
using System.Web;
using TTCustomSessionStore;
using TTCustomSessionStore.Models;

namespace DorsaNo.Sessions
{
    public class WebApiSession : ISession, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public TTSessionStore GetStore()
        {
            return _sessionStore;
        }

        private TTSessionStore _sessionStore;

        public double TimeoutSeconds
        {
            get
            {
                if (_sessionStore == null)
                {
                    throw new ArgumentNullException("No session store.");
                }

                return _sessionStore.Timeout.TotalSeconds;
            }
        }
        public DateTime ExpireTimeUTC
        {
            get
            {
                if (_sessionStore == null)
                {
                    throw new ArgumentNullException("No session store.");
                }
                return _sessionStore.ExpireDateTimeUTC;
            }
        }

        public WebApiSession(string apiKey)
        {
            _sessionStore = new TTSessionStore(apiKey);
            // ApiKey comes from the store's SessionId, not from the argument, so it reflects
            // whatever id the store settled on.
            ApiKey = this._sessionStore.SessionId;

            if (HttpContext.Current != null)
            {
                HttpContext.Current.OnRequestCompleted(context =>
                                                              {
                                                                  if (!_isDisposed)
                                                                      this._sessionStore.SaveChanges(10);
                                                              });
            }
            
        }

        public WebApiSession()
        {
            var apiKey = string.Empty;
            bool hasHttpContext = false;
            if (HttpContext.Current != null)
            {
                // The "as string" cast yields null when the item is missing or not a string, and
                // that null goes to the store.
                apiKey = HttpContext.Current.Items["ApiKeyClient"] as string;
                hasHttpContext = true; 
            }
            _sessionStore = new TTSessionStore(apiKey);
            ApiKey = _sessionStore.SessionId;

            
            if(hasHttpContext)
            {
                HttpContext.Current.OnRequestCompleted(context =>
                {
                    if (!_isDisposed)
                        this._sessionStore.SaveChanges(10);
                });
            }
           

            // Masking example: an ApiKey of "abcdef123" is logged as "****f123", while keys of
            // four or fewer characters are logged only as "****".
            string shownKey = string.IsNullOrEmpty(ApiKey) || ApiKey.Length <= 4
                ? "****"
                : "****" + ApiKey.Substring(ApiKey.Length - 4);
            log.Info("Current ApiKey: " + shownKey);
        }

        public string ApiKey { get; private set; }

        public virtual void Clear()
        {
            _sessionStore.Clear();
            _sessionStore.SaveChanges(10);
        }

        public virtual void Remove(string key)
        {
            _sessionStore.RemoveKey(key);
        }


        public virtual T Get<T>(string key)
        {
            _sessionStore.CheckTimeout();
            TTSession session = this._sessionStore.Session;

            return session.Load<T>(key);
        }

        public virtual void Set<T>(string key, T value)
        {
            _sessionStore.CheckTimeout();
            TTSession session = this._sessionStore.Session;

            session.Save<T>(key, value);
        }


        public virtual bool ContainsKey(string key)
        {
            
            TTSession session = this._sessionStore.Session;

            return session.IsExistKey(key);
        }

       
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The request-completed callbacks check this flag, so a request that ends after Dispose
        /// does not save through the nulled store.
        /// </summary>
        protected bool _isDisposed = false;
        protected void Dispose(bool disposing)
        {
            // With disposing false nothing is released; the class declares no finalizer that would
            // take this path.
            if (!disposing)
            {
                return;
            }

            if (_isDisposed)
            {
                return;
            }

            this._sessionStore.SaveChanges(10);
            this._sessionStore.Dispose();
            this._sessionStore = null;

            _isDisposed = true;
        }
        #endregion

        public virtual bool SaveChanges()
        {
            // Returns true when the store reports a nonzero result; the same argument of 10 is
            // passed at every save in this class.
            return this._sessionStore.SaveChanges(10) != 0;
        }
    }
}
