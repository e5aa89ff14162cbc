/*
 * Records the import outcome of one entry of a task. The unique (TaskId, EntryIndex) index allows
 * one report per entry number within a task, so AddWCXFRecordReport can update a report in place.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;

namespace TTTaskStore.Models
{
    [Table("tt_task_report")]
    public class TTTaskReport
    {
        [Key]
        public long Id { get; set; }

        [Index("idx_task_entry_index", Order = 1, IsUnique = true)]
        public long EntryIndex { get; set; }

        //是否成功
        public bool Success { get; set; }

        //错误码
        public TTTaskRetCode RetCode { get; set; }

        //错误信息
        public string ErrorMessage { get; set; }

        //---relationship---
        [Index("idx_task_entry_index", Order = 0, IsUnique = true)]
        [ForeignKey("Task")]
        public long TaskId { get; set; }
        public virtual TTTask Task { get; set; }
    }
}
