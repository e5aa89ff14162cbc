using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrasaNor.Models
{
    [Table("db_wcxf_rcd")]
    public class WCXFRecord
    {
        [Key]
        public long Id { get; set; }
        /// <summary>
        /// 为了持续登入一个要导出的记录, 首先要把其唯一编号保存在这个记录下
        /// </summary>
        [Column("ouid")]
        [Index("idx_file_id", IsUnique=true, Order = 1)]
        [MaxLength(64)]
        public string OrigUniqueID { get; set; }
        /// <summary>
        /// 特殊情况下, 关联的文档或对象会一次性或者批量分块导出, 那么此时 Record 的
        /// 数量和 WCXF 的数量应该是不一致的. 对于每次导出的而言, 都会尝试猜测或生成
        /// 一个 NewRecordGuid
        /// </summary>
        [Column("nrgid")]
        public Guid NewRecordGuid { get; set; }
        /// <summary>
        /// 写入时间
        /// </summary>
        [Column("ct")]
        public DateTime ImportTimeUTC { get; set; }
        /// <summary>
        /// 是否已经写入
        /// </summary>
        [Column("ic")]
        public bool IsComplete { get; set; }
        /// <summary>
        /// 在 WCXF 文档中唯一编号与关键词 FileID 合起的一组唯一编号, 条目的导出应保证不重复导出
        /// </summary>
        [Index("idx_file_id", IsUnique = true, Order = 0)]
        [ForeignKey("File")]
        [Column("fid")]
        public long FileID { get; set; }
        /// <summary>
        /// 每条下述的记录都归属于某一个具体的文件(如果是多段的, 那么此时都归属此唯一文件)
        /// </summary>
        public virtual WCXFFile File { get; set; }
        /// <summary>
        /// 记录的常规构造
        /// </summary>
        public WCXFRecord()
        {
            // Sequential GUIDs keep inserts in order when this column is indexed.
            NewRecordGuid = WCUtilSDK.Helpers.SequentialGuid.NewGuid();
            ImportTimeUTC = DateTime.UtcNow;
            IsComplete = false;
        }
    }
}
