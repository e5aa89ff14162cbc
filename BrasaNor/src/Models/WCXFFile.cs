using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace BrasaNor.Models
{
    /// <summary>
    /// Short column names keep the stored schema compact; changing any name changes the model and
    /// triggers a drop and recreate.
    /// </summary>
    [Table("db_wcxf")]
    public class WCXFFile
    {
        /// <summary>
        /// 这个关键词用于存储导出 WCXF 记录时用到的各种关键字
        /// </summary>
        [Key]
        public long Id { get; set; }
        /// <summary>
        /// 要导出或导出到
        /// </summary>
        [Column("f")]
        [Required]
        public string FileName { get; set; }
        /// <summary>
        /// 文件的特征, 由 file 和库文件确定, 例如 MD5(file + sql file name)
        /// </summary>
        [Column("fmd")]
        [Required]
        [MaxLength(128)]
        public string FeatureMD5 { get; set; }

        /// <summary>
        /// 请注意 这个MD5 是根据前选项
        /// </summary>
        [Column("md")]
        [MaxLength(128)]
        [Required]
        public string MD5 { get; set; }
        /// <summary>
        /// 判断导出是否完成
        /// </summary>
        [Column("ic")]
        public bool IsCompleted { get; set; }
        /// <summary>
        /// 这个导出这个文件的时间(当重新打开时, 首先查找该更新的记录)
        /// </summary>
        [Column("ct")]
        public DateTime ImportTimeUTC { get; set; }
        /// <summary>
        /// 所有文件的应用程序
        /// </summary>
        [Column("as")]
        public string Setting { get; set; }
        /// <summary>
        /// Virtual lets Entity Framework lazy-load the records; the constructor's empty set means a
        /// new file starts with no records.
        /// </summary>
        public virtual HashSet<WCXFRecord> RecordSet { get; set; }
        /// <summary>
        /// 常规构造
        /// </summary>
        public WCXFFile()
        {
            FileName = null;
            ImportTimeUTC = DateTime.UtcNow;
            IsCompleted = false;
            // MD5 starts empty but is required, so it must be set before saving.
            MD5 = string.Empty;
            Setting = string.Empty;
            RecordSet = new HashSet<WCXFRecord>();
        }
        /// <summary>
        /// 设定应用程序设置
        /// </summary>
        /// <typeparam name="T">传入可序列化的结构体或类</typeparam>
        public void SetSetting<T>(T setting) where T: class
        {
            // Passing null stores the JSON text "null", which reads back as null.
            var val = JsonConvert.SerializeObject(setting);
            Setting = val;
        }
        /// <summary>
        /// 获取应用程序设置
        /// </summary>
        /// <typeparam name="T">获取或加载到的类型结构体</typeparam>
        /// <returns>一定是合法类型, 或是空值</returns>
        public T GetSetting<T>() where T: class
        {
            string setting = Setting;
            // A file with no saved setting reads back as null.
            if(string.IsNullOrEmpty(setting))
            {
                return default(T);
            }
            var val = JsonConvert.DeserializeObject<T>(setting);
            return val;
        }
    }
}
