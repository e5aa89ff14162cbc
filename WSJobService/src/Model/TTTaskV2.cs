/*
 * Flat V2 task row keyed by a Guid, whose 32-digit "N" form serves as the unique token. The task
 * type is stored as an int column and exposed through an enum property. The task's info and its
 * execution status are each stored as a BSON byte array, through a pair of private helpers built
 * on Newtonsoft's serializer. A new row gets a fresh guid, the current UTC time as its creation
 * time, and an expiry one day later.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json;
using System.IO;

namespace WSJobService.Model
{
    [Table("tt_task_v2")]
    public class TTTaskV2
    {
        [Key]
        public Guid Guid { get; set; }

        [Index(IsUnique = true)]
        [MaxLength(128)]
        public string Token { get; set; }

        public TTTaskInQueueStatus Status { get; set; }

        /// <summary>
        /// TaskType is not mapped, so the database holds only _taskType. LINQ to Entities queries
        /// must therefore filter on _taskType, as the importer's queries do.
        /// </summary>
        [NotMapped]
        public TTTaskV2ClassType TaskType
        {
            get
            {
                return (TTTaskV2ClassType)this._taskType;
            }
            set
            {
                this._taskType = (int)value;
            }
        }

        public int _taskType { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime? ExecutedTimeUTC { get; set; }

        public DateTime? ExpiredTimeUTC { get; set; }

        public byte[] Bytes { get; set; }

        public byte[] ExecuteStatus { get; set; }

        /// <summary>
        /// Setting Guid directly would leave the old Token in place. This method keeps the two in
        /// step.
        /// </summary>
        public void SetGuid(Guid guid)
        {
            this.Guid = guid;
            // The "N" format gives 32 hex digits without hyphens, which fits within Token's
            // 128-character limit.
            this.Token = guid.ToString("N");
        }

        public void SetTaskInfo<T>(T obj)
        {
            this.Bytes = this.ConvertToBson(obj);
        }

        public T GetTaskInfo<T>()
        {
            return this.ConvertFromBson<T>(this.Bytes);
        }

        public void SetTaskStatus<T>(T status)
        {
            this.ExecuteStatus = this.ConvertToBson(status);
        }

        public T GetTaskStatus<T>()
        {
            return this.ConvertFromBson<T>(this.ExecuteStatus);
        }

        private byte[] ConvertToBson<T>(T obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, obj);

                    return ms.ToArray();
                }
            }
        }

        private T ConvertFromBson<T>(byte[] bytes)
        {
            // Null or empty arrays give default(T). GetTaskStatus on a task that was never given a
            // status therefore returns null for a reference type.
            if (bytes == null || bytes.Any() == false)
            {
                return default(T);
            }
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (BsonReader reader = new BsonReader(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    return serializer.Deserialize<T>(reader);
                }
            }
        }

        public TTTaskV2()
        {
            this.Guid = Guid.NewGuid();
            this.Token = this.Guid.ToString("N");
            this.CreatedTimeUTC = DateTime.UtcNow;
            this.ExecutedTimeUTC = null;
            this.ExpiredTimeUTC = DateTime.UtcNow.AddDays(1);
            this.Bytes = null;
            this.ExecuteStatus = null;
        }
    }
}
