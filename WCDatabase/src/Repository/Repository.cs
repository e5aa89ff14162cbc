/*
 * Generic repository base that works on one entity type through a DbContext it is given, plus a
 * parameter holder for account updates. It offers transaction scopes and SaveChanges wrappers over
 * that context, and a thread-safe event that derived repositories raise through OnAddSystemLog.
 * Disposing only drops the context reference; the context stays with whoever created it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Reflection;
using System.Transactions;
using System.Threading;
using log4net;
namespace WCDatabase.Repository
{
    /// <summary>
    /// All fields start null, so only the ones a caller assigns carry a value; the bool? flags can
    /// tell "not given" apart from false.
    /// </summary>
    public class clsUpdateAccountInfo
    {
        public string strPassword;
        public string strEmail;
        public string strDescription;
        public bool? bAccountDisabled;
        public bool? bEnableMyFavorite;
        public bool? bEnableForceUpdate;
        public bool? bEnableExportContacts;
        public clsUpdateAccountInfo()
        {
            strPassword = null;
            strEmail = null;
            strDescription = null;
            bAccountDisabled = null;
            bEnableMyFavorite = null;
            bEnableForceUpdate = null;
            bEnableExportContacts = null;
        }
    }

    /// <summary>
    /// 通用repository操作，提供针对固定实体的增删改查操作方法
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public class Repository<TEntity> : IDisposable where TEntity : class
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected DbContext _dbContext;
        protected bool _disposed;

        /// <summary>
        /// Add an event to perform operations after adding a piece of data
        /// </summary>
        public delegate void PostActionHandler(object sender, PostActionEventArgs args);
        private PostActionHandler AddSystemLogPostActionHandler;

        /// <summary>
        /// Stores the given context; this class never disposes it.
        /// </summary>
        public Repository(DbContext db)
        {
            _dbContext = db;
        }

        protected DbContext Context
        {
            get
            {
                return _dbContext;
            }
        }

        /// <summary>
        /// Resolved from the context on each access; after Dispose the context is null and this
        /// throws.
        /// </summary>
        protected DbSet<TEntity> Set
        {
            get
            {
                return _dbContext.Set<TEntity>();
            }
        }

        /// <summary>
        /// The caller must call Complete and dispose the returned scope. Required joins an ambient
        /// scope if one exists; the defaults are ReadCommitted and a one-minute timeout.
        /// </summary>
        public virtual TransactionScope BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            var transactionOptions = new TransactionOptions();
            transactionOptions.IsolationLevel = isolationLevel;
            transactionOptions.Timeout = new TimeSpan(0, 1, 0);
            return new TransactionScope(TransactionScopeOption.Required, transactionOptions);
        }

        public virtual int SaveChanges()
        {
            return _dbContext.SaveChanges();
        }

        /// <summary>
        /// Wraps SaveChanges in its own Required scope with a one-minute timeout, so a failure
        /// skips Complete and disposing the scope rolls back. Returns the number of entries EF
        /// wrote.
        /// </summary>
        public virtual int SaveChanges(IsolationLevel isolationLevel)
        {
            var transactionOptions = new TransactionOptions();
            transactionOptions.IsolationLevel = isolationLevel;
            transactionOptions.Timeout = new TimeSpan(0, 1, 0);
            using (var transaction = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                int result = _dbContext.SaveChanges();
                transaction.Complete();
                return result;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: the flag is set only on the disposing path, and that path just drops the
        /// context reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                if (_dbContext != null)
                {
                    _dbContext = null;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Add an event to perform operations that add a pieces of data
        /// </summary>
        public event PostActionHandler EventAddSystemLog
        {
            // Subscribes without a lock. It combines the handler with the current delegate, then
            // CompareExchange stores the result only if the field still holds that delegate; if
            // another thread changed it first, the loop retries with the new value.
            add
            {
                PostActionHandler handler;
                PostActionHandler comparedValue;
                do
                {
                    handler = AddSystemLogPostActionHandler;
                    comparedValue = handler;
                    PostActionHandler value2 = (PostActionHandler)Delegate.Combine(comparedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<PostActionHandler>(ref AddSystemLogPostActionHandler, value2, comparedValue);
                }
                while (handler != comparedValue);
            }
            // Uses the same retry loop with Delegate.Remove; removing a handler that was never
            // subscribed leaves the list unchanged.
            remove
            {
                PostActionHandler handler;
                PostActionHandler comparedValue;
                do
                {
                    handler = AddSystemLogPostActionHandler;
                    comparedValue = handler;
                    PostActionHandler value2 = (PostActionHandler)Delegate.Remove(comparedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<PostActionHandler>(ref AddSystemLogPostActionHandler, value2, comparedValue);
                }
                while (handler != comparedValue);
            }
        }
        protected void OnAddSystemLog(PostActionEventArgs args)
        {
            // Reading the field into a local means an unsubscribe on another thread after the null
            // check cannot lead to calling null. Handlers get this repository as the sender.
            PostActionHandler temp = AddSystemLogPostActionHandler;
            if (temp != null)
                temp(this, args);
        }
        
    }
}
