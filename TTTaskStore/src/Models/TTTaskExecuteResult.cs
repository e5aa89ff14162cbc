/*
 * Holds at most one execution outcome per task; its key is the task's Id, so the result shares its
 * primary key with tt_task.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;


namespace TTTaskStore.Models
{
    [Table("tt_task_exe_result")]
    public class TTTaskExecuteResult
    {
        [Key, ForeignKey("Task")]
        public long Id {get;set;}

        public virtual TTTask Task {get;set;}

        //是否成功
        public bool Success {get;set;}

        //错误信息
        public string ErrorMessage {get;set;}

        //退出码
        public int ExitCode {get;set;}
    }
}
