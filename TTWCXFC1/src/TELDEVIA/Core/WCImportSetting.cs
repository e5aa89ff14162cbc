/*
 * Carries the settings for one import as plain properties with no checks: database connection,
 * file path with its MD5 value, import range and target category GUID.
 */
using System;
using System.Data.SqlClient;


namespace TTWCXF_C1.Core
{
    public class WCImportSetting
    {
        //数据库连接字符串
        public string ConnectionString { get; set; }
        //文件路径
        public string FilePath { get; set; }
        //md5值
        public string MD5 { get; set; }
        //导入范围
        public ImportRangeEnum Option { get; set; }
        //关联类别
        public Guid ToCategoryGuid { get; set; }
    }
}
