/*
 * Implements named, time-limited locks as rows in the WCLock table, so separate callers sharing
 * the database can take turns on a resource. TryGetLock reads the row by name inside a
 * serializable transaction. It then inserts a new row, renews an expired one, or gives up while
 * the current expiry has not passed. The change is saved and committed in that same transaction.
 * ReleaseLock deletes the row, either by name or as the object TryGetLock returned, so the next
 * caller can take it at once.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Transactions;
using WCDatabase.Models;

namespace WCDatabase.Repository
{
    /// <summary>
    /// 使用该管理器来分布式地锁住资源。该管理器不会控制对公共资源的访问，而是
    /// 仅仅处理和返回锁定并且禁用该资源
    /// </summary>
    public class LockRepository : Repository<WCLock>
    {
        public LockRepository(System.Data.Entity.DbContext context)
            : base(context)
        {

        }

        /// <summary>
        /// A static logger shared by all instances; it only records lock acquisition failures.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 尝试锁住一个数据表（默认30分钟）
        /// </summary>
        /// <param name="lockname">锁的名称</param>
        /// <param name="wcLock">成功时返回获得的锁对象，否则为null</param>
        public bool TryGetLock(string lockname, out WCLock wcLock)
        {
            wcLock = null;
            // Uses a fixed 30-minute timeout.
            return TryGetLock(lockname, 30, out wcLock);
        }

        /// <summary>
        /// 尝试锁住一个数据表
        /// </summary>
        /// <param name="lockName">锁住的名称</param>
        /// <param name="timeout_minutes">超时分钟数</param>
        /// <param name="wcLock">成功时返回获得的锁对象，否则为null</param>
        public bool TryGetLock(string lockName, int timeout_minutes, out WCLock wcLock)
        {
            wcLock = null;
            try
            {
                // Serializable isolation keeps the read, insert or renew, and save atomic, so two
                // callers cannot both see the lock as free.
                using (TransactionScope tran = base.BeginTransaction(IsolationLevel.Serializable))
                {
                    var dbSet = Context.Set<WCLock>();
                    var lockQuery = dbSet.SingleOrDefault(obj => obj.Name.Equals(lockName));
                    if (lockQuery == null)
                    {
                        lockQuery = new WCLock(lockName, timeout_minutes);
                        dbSet.Add(lockQuery);
                    }
                    else
                    {
                        DateTime now = DateTime.UtcNow;
                        // The lock is still held while now is before its expiry. For example, with
                        // an expiry of 10:30 a call at 10:20 returns false, while a call at 10:40
                        // renews the lock.
                        if (now < lockQuery.ExpireTimeUTC)
                        {
                            // Leaving the using block without Complete rolls the scope back;
                            // nothing was written.
                            return false;
                        }
                        else
                        {
                            lockQuery.ResetExpireTimeUTC(timeout_minutes);
                        }
                    }
                    try
                    {
                        Context.SaveChanges();
                    }
                    catch
                    {
                        // Detaching the failed entity keeps the shared Context from retrying the
                        // same add or change on a later SaveChanges.
                        Context.Entry(lockQuery).State = System.Data.Entity.EntityState.Detached;
                        throw;
                    }
                    tran.Complete();
                    wcLock = lockQuery;
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a conflict with a concurrent insert of the same name, is
                // logged and turned into a false result.
                log.Error("Failed to obtain the lock item in the lock table.", e);
            }
            return false;
        }

        /// <summary>
        /// 释放表上指定的锁.
        /// </summary>
        /// <param name="lockName">要释放的锁名称。</param>
        public void ReleaseLock(string lockName)
        {
            using (TransactionScope tran = base.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                System.Data.Entity.DbSet<WCLock> dbSet = Context.Set<WCLock>();
                // A missing name is ignored: the scope ends without Complete, and nothing was
                // written.
                var lockItem = dbSet.SingleOrDefault(obj => obj.Name.Equals(lockName));
                if (lockItem != null)
                {
                    dbSet.Remove(lockItem);
                    Context.SaveChanges();
                    tran.Complete();
                }
            }
        }

        public void ReleaseLock(WCLock lockItem)
        {
            if (lockItem == null)
            {
                return;
            }
            using(TransactionScope tran = base.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                // The row is deleted unconditionally, whether or not it has expired, even if
                // another caller renewed it.
                Context.Set<WCLock>().Remove(lockItem);
                Context.SaveChanges();
                tran.Complete();
            }
        }
    }
}
