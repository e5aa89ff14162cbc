/*
 * Defines the task entity, its status and return-code enums, and helpers that store typed values
 * as child item rows. The constructor sets the creation time and an expiry 30 days later, and
 * cleanup compares against that expiry. SetKeyValue and GetKeyValue find an item by key in the
 * task's item set, create one when writing a new key, and hand serialization to that item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace TTTaskStore.Models
{
    public enum TTTaskStatus
    {
        None = 0,

        // 1x: 准备状态不同状态
        //置为Prepare的条件是：1.数据库中不存在同样Token的Task
        //                     2.数据库中存在，但是TaskInfo的sha1值不相同，说明更新的TaskInfo
        Prepare = 1,

        // 2x: 已准备好并已提交状态
        //设置为InQueue的条件是
        //1.掉用过transfer接口
        //2.传入的TaskInfo的sha1值还没有发生改变
        //BackgroundService-->拿到Token后，调用getTaskInfo会返回500，表示server正忙。此时further check一下
        //数据库中是否是InQueue，如果是：则再调用一次getTaskInfo，如果还是返回500，则判定taskinfo对象被修改
        //了，此时调用setTaskInfo接口重新设置TaskInfo进行发送（注意：现在设计为不存在快速重传机制，接口请求的错误，都要再执行一次setTaskInfo）
        InQueue = 10,

        // 3x：正在执行的Task的状态
        //设置为Running的条件是：BackgroundService调用了Transfer成功，说明server满足可以执行该Task
        Running,

        // 4x: 结束状态, 成功或者失败
        Completed = 12,
        /// <summary>
        /// Numbering continues from Completed, so Running is 11 and Failed is 13.
        /// </summary>
        Failed,

        // 007 与 027 使用的名称 (names 007 and 027 use for the states above)
        WaitToJoinQueue = Prepare,
        /// <summary>
        /// An alias has the same value as the state it names, so a stored Pending and a stored
        /// InQueue are the same value and cannot be told apart.
        /// </summary>
        Pending = InQueue,
        WaitToAssignWork = InQueue,
        Processing = Running,
        Assigned = Running,
        Done = Completed,
        /// <summary>
        /// The member after Error (13) is DoneWithError, which gets 14, a value of its own.
        /// </summary>
        Error = Failed,
        // 027 显示的另一种结束状态; 007 不设置 (an end state 027 shows; nothing sets it)
        DoneWithError,
    }

    public enum TTTaskRetCode
    {
        Success = 0,
        //后台任务有关
        Error_WCXFFileNotFound    = -100,
        //wcxf requset status field:0==connet服务器超时
        //wcxf requset status field:1==下载文件超时
        //wcxf requset status field:2==wcxf文件解压失败
        //wcxf requset status field:3==wcxf文件解压时发生未处理的异常
        //wcxf requset status field:5==wcxf文件内部格式和版本与当前后台程序不匹配,无法录入
        //wcxf requset status field:100==自定义错误
        //wcxf requset status field:>1000==Windows系统错误代码
    }

    [Table("tt_task")]
    public class TTTask
    {
        /// <summary>
        /// Days from CreatedTimeUTC to ExpiredTimeUTC for a new task.
        /// </summary>
        private const int kExpireDays = 30;

        [Key]
        public long Id {get;set;}

        [MaxLength(256)]
        [Index(IsUnique = true)]
        public string Token {get;set;}

        public DateTime CreatedTimeUTC {get;set;}

        public DateTime ExpiredTimeUTC {get;set;}

        public long RecordCount {get;set;} 
         
        /// <summary>
        /// The database maintains this value; as a concurrency token, it makes SaveChanges fail if
        /// the row changed after it was read.
        /// </summary>
        [Timestamp]
        public byte[] _db_row_version { get; set; }

        /// <summary>
        /// Text form of _db_row_version: base64 of the bytes, with null mapped to an empty string
        /// and back.
        /// </summary>
        [NotMapped]
        public string RowVersion
        {
            get
            {
                if (_db_row_version == null) {
                    return string.Empty;
                } else {
                    return Convert.ToBase64String(_db_row_version);
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value)) {
                    _db_row_version = null;
                } else {
                    _db_row_version = Convert.FromBase64String(value);
                }
            }
        }

        public TTTaskStatus Status {get;set;}

        public int Type {get;set;}

		public virtual HashSet<TTTaskItem> TaskItemSet {get;set;}

        public virtual HashSet<TTTaskReport> TaskReportSet {get;set;}

        public virtual TTTaskSummary TaskSummary {get;set;}

		public virtual TTTaskExecuteResult TaskResult {get;set;}


		public TTTask()
		{
			this.CreatedTimeUTC = DateTime.UtcNow;
			// A task created on day 0 is removed by the first CleanOldWCXFTasks run after day 30.
			this.ExpiredTimeUTC = DateTime.UtcNow.AddDays(kExpireDays);
			this.TaskItemSet = new HashSet<TTTaskItem>();
            this.TaskReportSet = new HashSet<TTTaskReport>();
            this.Status = TTTaskStatus.None;
		}

		public void SetKeyValue<T>(string key, T val)
		{
			// SingleOrDefault throws if two items share a key; the unique (TaskId, Key) index
			// keeps such rows out of the database.
			var item = this.TaskItemSet.SingleOrDefault(obj => obj.Key.Equals(key));
			if (item == null) {
				item = new TTTaskItem(){ Key = key };
				this.TaskItemSet.Add(item);
			}
			// An existing item is overwritten, so writing the same key again replaces its value
			// instead of adding a second item.
			item.SetValue<T>(val);
		}

		public T GetKeyValue<T>(string key)
		{
			var item = this.TaskItemSet.SingleOrDefault(obj => obj.Key.Equals(key));
			if (item == null) {
				// A missing key returns default(T), the same result as a stored default value.
				return default(T);
			}
			return item.GetValue<T>();
		}
    }
}
