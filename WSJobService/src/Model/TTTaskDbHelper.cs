/*
 * Runs the job service's queue and server registry on a TTTaskDbContext. It counts and totals
 * queued tasks, adds a job once per token, and picks the oldest task that is not being processed.
 * It also updates a task's status and deletes a task together with its items and info. Servers are
 * registered by GUID, and their WSServerInfo is stored as a keyed value that is rewritten only
 * when its digest changes. Every method that changes data calls SaveChanges itself.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using WSJobService.Model.Helper;

namespace WSJobService.Model
{
    internal class TTTaskDbHelper
    {
        const string kServerInfoKey = "kServer_Info_Key";

        TTTaskDbContext _db;

        public TTTaskDbHelper(TTTaskDbContext context)
        {
            _db = context;
        }

        protected TTTaskDbContext Context 
        {
            get { return _db; }
        }

        public int GetQueueTaskCount()
        {
            // Only InQueue tasks are counted, and the count runs in the database.
            int count = (from obj in Context.TaskSet where obj.Status == TTTaskInQueueStatus.InQueue select obj).Count();
            return count;
        }
      
        public void GetFileSizeAndWCXFRecordCount(out long fileSize, out long wcxfRcdCount)
        {
            fileSize = 0;
            wcxfRcdCount = 0;

            // Only the two numbers of each queued task are loaded, then summed in memory. For
            // example, tasks of 10 and 20 bytes give fileSize 30, and with no queued tasks both
            // outputs stay 0.
            var tasks = (from t in Context.TaskSet where t.Status == TTTaskInQueueStatus.InQueue select new { fs = t.TaskInfo.FileSize, rc = t.TaskInfo.RecordCount }).ToList();

            foreach (var task in tasks)
            {
                fileSize += task.fs;
                wcxfRcdCount += task.rc;
            }
        }

        public bool IsTaskInQueue(string token)
        {
            // A null or empty token is never looked up and counts as not queued.
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            // A task with this token matches in any status, not only InQueue.
            bool result = Context.TaskSet.Any(obj => obj.Token.Equals(token));
            return result;
        }

        public TTRetCode AddJobInQueue(string token, WSJobInfo jobInfo)
        {
            bool taskInQueue = IsTaskInQueue(token);
            if (taskInQueue)
            {   // 只返回true,true表示任务已存在.
                return TTRetCode.True;
            }

            // A new task starts as InQueue and is saved at once.
            TTTask task = jobInfo.ToTTTask(TTTaskInQueueStatus.InQueue);
            {
                Context.TaskSet.Add(task);
                Context.SaveChanges();
            }

            return TTRetCode.True; 
        }

        public TTTask PickOneJob()
        {
            // Takes the oldest task by CreatedTimeUTC, in any status except Processing, or null if
            // there is none. The task's status is left unchanged here.
            var task = (from t in Context.TaskSet.OrderBy(t => t.CreatedTimeUTC) where (t.Status != TTTaskInQueueStatus.Processing) select t).FirstOrDefault();
            return task;
        }

        public TTTask GetTaskByToken(string token) 
        {
            // Returns null for an unknown token and throws if more than one task has it.
            TTTask job = Context.TaskSet.SingleOrDefault(obj => obj.Token.Equals(token));
            return job;
        }

        public void UpdateStatus(string token, TTTaskInQueueStatus status)
        {
            TTTask task = GetTaskByToken(token);
            if (task == null)
            {
                return;
            }
            
            task.Status = status;
            
            // Only the change to Processing sets ExecuteTimeUTC. Other statuses keep the last
            // stamp.
            if (status == TTTaskInQueueStatus.Processing)
            {
                task.ExecuteTimeUTC = DateTime.UtcNow;
            }

            Context.SaveChanges();
        }

        public void RemoveTask(string token)
        {
            TTTask job = GetTaskByToken(token);
            if (job == null)
            {
                return;
            }

            // The items are copied to a list first, because removing them from the context while
            // looping over the navigation collection would change that collection during the loop.
            var itemList = job.TaskItemSet.ToList();
            if (itemList != null)
            {
                itemList.ForEach(obj => 
                    { 
                        Context.TaskItemSet.Remove(obj); 
                    });
            }

            // The dependent info row, which shares the task's key, is removed and unlinked like
            // the items, so no dependent rows are left.
            if (job.TaskInfo != null)
            {
                Context.TaskInfoSet.Remove(job.TaskInfo);
                job.TaskInfo = null;
            }

            Context.TaskSet.Remove(job);
            // A single SaveChanges deletes the items, the info and the task together.
            Context.SaveChanges();
        }

        internal bool RegisterServer(WSServerInfo servInfo)
        {
            if (servInfo == null || !servInfo.IsValidParameters())
            {
                return false;
            }

            string servGuid = servInfo.ServerGuid;
            // An unknown GUID creates a new server row stamped with the current UTC time. A known
            // GUID reuses the existing row.
            TTServerInfo servDbInfo = Context.ServerInfoSet.SingleOrDefault(obj => obj.ServerGuid.Equals(servGuid));
            if (servDbInfo == null)
            {
                servDbInfo = new TTServerInfo();
                servDbInfo.ServerGuid = servGuid;
                Context.ServerInfoSet.Add(servDbInfo);
            }

            // The incoming info is hashed the same way SetValue hashes it. An unchanged
            // registration therefore matches and returns true without saving, while a new server,
            // which has no items, always gets saved.
            var md5 = TTMD5.CalculateMD5(servInfo);
            bool res = servDbInfo.IsKeyEquals(kServerInfoKey, md5);
            if(res)
            {
                return true;
            }

            servDbInfo.SetKeyValue(kServerInfoKey, servInfo);
            Context.SaveChanges();
            return true;
        }

        internal WSServerInfo GetServerInfo(string servGuid) 
        {
            // An empty GUID, an unknown server, or a server without the stored key all give null.
            if (string.IsNullOrEmpty(servGuid))
            {
                return null;
            }

            TTServerInfo servDbInfo = Context.ServerInfoSet.SingleOrDefault(obj => obj.ServerGuid.Equals(servGuid));
            if (servDbInfo == null)
            {
                return null;
            }

            return servDbInfo.GetKeyValue<WSServerInfo>(kServerInfoKey);
        }

        internal List<string> GetRegisterServerGuidList()
        {
            // GUIDs come back with the newest registration first, and an empty table gives an
            // empty list.
            List<string> list = (from serv in Context.ServerInfoSet orderby serv.RegisterTimeUTC descending select serv.ServerGuid).ToList();
            if (list == null)
            {
                list = new List<string>();
            }
            return list;
        }
    }
}
