/*
 * Entity Framework model for queued tasks. A TTTask row holds a token, a status and its times,
 * plus a set of key/value items whose values are stored as BSON bytes through Newtonsoft's
 * JsonSerializer. SetKeyValue and GetKeyValue look an item up by key in the task's item set. A
 * write creates the item if it is missing, and a read of a missing key returns default(T). The
 * context exposes the task, item, info, server info and V2 task sets, and its static constructor
 * sets how the database is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Data.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.IO;

namespace WSJobService.Model
{
    [Table("tt_task")]
    public class TTTask
    {
        [Key]
        public long Id { get; set; }
        /// <summary>
        /// Token and Status share one unique index, so the same token may appear once per status
        /// rather than once overall.
        /// </summary>
        [Index("idx_token_status", 0, IsUnique = true)]
        [MaxLength(128)]
        public string Token { get; set; }
        [Index("idx_token_status", 1, IsUnique = true)]
        public TTTaskInQueueStatus Status { get; set; }
        public DateTime CreatedTimeUTC { get; set; }
        public DateTime? ExecuteTimeUTC { get; set; }
        public DateTime ExpireTimeUTC { get; set; }

        public virtual HashSet<TTTaskItem> TaskItemSet { get; set; }
        public virtual TTTaskInfo TaskInfo { get; set; }


        /// <summary>
        /// A new task starts InQueue and not yet executed, with an empty item set. It expires two
        /// days after creation: one created at 12:00 UTC on day 1 expires at 12:00 UTC on day 3.
        /// </summary>
        public TTTask()
        {
            this.Status = TTTaskInQueueStatus.InQueue;
            var now = DateTime.UtcNow;
            this.CreatedTimeUTC = now;
            this.ExpireTimeUTC = now.AddDays(2);
            this.ExecuteTimeUTC = null;
            this.TaskItemSet = new HashSet<TTTaskItem>();
        }
        public TTTask(string token)
            : this()
        {
            this.Token = token;
        }

        internal void SetKeyValue<T>(string key, T val)
        {
            // The search covers only the items held in TaskItemSet. SingleOrDefault throws if two
            // of them carry the same key.
            TTTaskItem item = this.TaskItemSet.SingleOrDefault(obj => obj.Key.Equals(key));
            if (item == null)
            {
                item = new TTTaskItem();
                item.Key = key;
                this.TaskItemSet.Add(item);
            }
            item.SetValue(val);
        }

        internal T GetKeyValue<T>(string key)
        {
            TTTaskItem item = this.TaskItemSet.SingleOrDefault(obj => obj.Key.Equals(key));
            if (item == null)
            {
                // A missing key gives default(T), such as null for a string or 0 for an int.
                return default(T);
            }
            T value = item.GetValue<T>();
            return value;
        }
    }

    public class TTTaskDbContext : DbContext
    {
        public DbSet<TTTask> TaskSet { get; set; }
        public DbSet<TTTaskItem> TaskItemSet { get; set; }
        public DbSet<TTTaskInfo> TaskInfoSet { get; set; }
        public DbSet<TTServerInfo> ServerInfoSet { get; set; }
        public DbSet<TTServerInfoItem> ServerInfoItemSet { get; set; }
        public DbSet<TTTaskV2> TaskV2Set { get; set; }

        static TTTaskDbContext()
        {
            // Whenever the mapped classes change, Entity Framework drops and recreates the whole
            // database on first use, and every stored row is lost.
            Database.SetInitializer<TTTaskDbContext>(new DropCreateDatabaseIfModelChanges<TTTaskDbContext>());
        }

    }

    [Table("tt_task_item")]
    public class TTTaskItem
    {
        public long Id { get; set; }

        /// <summary>
        /// TaskId and Key together form a unique index, so a task holds at most one item per key,
        /// which matches the single lookup in SetKeyValue.
        /// </summary>
        [ForeignKey("Task")]
        [Index("idx_task_item_unique", 0, IsUnique = true)]
        public long TaskId { get; set; }
        public virtual TTTask Task { get; set; }

        [Index("idx_task_item_unique", 1, IsUnique = true)]
        [MaxLength(256)]
        public string Key { get; set; }
        public byte[] Bytes { get; set; }

        /// <summary>
        /// Entity Framework checks this row version on update. Saving an item that was changed
        /// elsewhere since it was loaded raises a concurrency exception.
        /// </summary>
        [Timestamp]
        public byte[] _db_row_version { get; set; }

        internal void SetValue<T>(T val)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, val);

                    this.Bytes = ms.ToArray();
                }
            }
        }

        internal T GetValue<T>()
        {
            // Null or empty bytes give default(T), so the reader is never handed an empty stream.
            if (this.Bytes == null || this.Bytes.Any() == false)
            {
                return default(T);
            }
            using (MemoryStream ms = new MemoryStream(this.Bytes))
            {
                using (BsonReader reader = new BsonReader(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    return serializer.Deserialize<T>(reader);
                }
            }

        }
    }
}
