/*
 * Holds one task's record count and file size in tt_task_info, sharing its primary key with the
 * owning TTTask one to one.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;
using System.Web;

namespace WSJobService.Model
{
    [Table("tt_task_info")]
    public class TTTaskInfo
    {
        [Key]
        [ForeignKey("Task")]
        public long Id { get; set; }
        public virtual TTTask Task { get; set; }

        public long RecordCount { get; set; }

        public long FileSize { get; set; }
    }
}
