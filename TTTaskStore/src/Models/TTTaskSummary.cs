/*
 * Stores the aggregate counts of a task. Its key is the task's Id, so each task has at most one
 * summary, and UpdateWCXFSummary overwrites all three counts on every call.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;

namespace TTTaskStore.Models
{
    [Table("tt_task_summary")]
    public class TTTaskSummary
    {
        [Key, ForeignKey("Task")] 
        public long Id {get;set;}

        public virtual TTTask Task {get;set;}

        public long SuccessCount {get;set;}

        public long FailedCount {get;set;}

        public long AllCount {get;set;}
    }
}
