using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using BrasaNor.Models;

namespace BrasaNor.Adapter
{
    /// <summary>
    /// 这是一个适配器类, 如果是新项目, 尽量不要继承这个类.
    /// 它是一个 *非线程安全* 的适配器, 主要作用是
    /// 1. 提供对文件的读写操作能力
    /// 2. 提供对记录的读写操作能力
    /// 3. 提供对文件路径的存储
    /// 4. 提供对于此数据库的接口访问
    /// 写入吗最简的例子如下
    /// <code>
    /// var fileAdapter = new FileAdapter();
    /// fileAdapter.Open();
    /// // all code
    /// fileAdapter.Close();
    /// </code>
    /// 在这里的Close() 隐含了SaveChange 函数的全部内容
    /// 在Open() 与 Close() 之间的任何对于此类的修改都会一直保留在数据库的
    /// 访问上下文中。如果借用 EntityFW 中的概念, 就是当一个 DbContent 的
    /// 生存周期完成后, 与生命周期期间读写的任何辅助的实体就会被回收
    /// </summary>
    public class FileAdapter
    {
        /// <summary>
        /// 无效的记录或是文件 ID
        /// </summary>
        public const long InvalidID = -1;
        /// <summary>
        /// 静态函数, 根据一个wcxf 的文件名获取数据库中的 id
        /// 这个函数会自动处理连接数据库的过程
        /// </summary>
        /// <param name="connStr">连接字符串(包括了 inst id 和一些机器信息)</param>
        /// <param name="wcxfPath">一个WCXF 文档的文件路径</param>
        /// <param name="headerMD5">根据头内容计算出的 MD5</param>
        /// <returns>ID</returns>
        public static long GetFileID(string connStr, string wcxfPath, string headerMD5)
        {
            // Any null or empty argument yields InvalidID rather than throwing, so callers must
            // test the result against InvalidID.
            if (string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(wcxfPath) || string.IsNullOrEmpty(headerMD5))
            {
                return InvalidID;
            }
            var fileName = System.IO.Path.GetFileName(wcxfPath);
            using (var db = new WCXFDbContent())
            {
                // The feature hash covers the connection string plus only the file name, so the
                // same name in different folders shares a FeatureMD5; the full path match below
                // tells them apart.
                var feature = Util.ToMD5(connStr + fileName);
                // 检索所有结果倒序排列
                var v = db.WCXFFileSet.Where(obj => 
                    obj.FeatureMD5.Equals(feature) &&
                    obj.FileName.Equals(wcxfPath) && 
                    obj.MD5.Equals(headerMD5)).OrderByDescending(obj => obj.ImportTimeUTC).FirstOrDefault();
                // No matching row means there is nothing to resume.
                if (v == null)
                {
                    return InvalidID;
                }
                // A completed job is reported the same as a missing one: there is nothing left to
                // resume, so the caller starts fresh.
                if (v.IsCompleted)
                {
                    return InvalidID;
                }
                return v.Id;
            }
            
        }
        #region Data Members
        private WCXFDbContent _db = null;
        #endregion  //Data Members
        #region DB Access Methods
        /// <summary>
        /// 打开文件适配器, 这样可以使得应用程序可以直接操作底层的数据库文件
        /// </summary>
        public void Open()
        {
            // Calling Open() twice keeps the first context, so entities loaded earlier stay
            // tracked.
            if (_db != null)
            {
                return;
            }
            _db = new WCXFDbContent();
        }
        /// <summary>
        /// 关闭适配器
        /// 这时会完成对于数据库的提交
        /// </summary>
        public void Close()
        {
            if (_db == null)
            {
                return;
            }
            // Disposing the context does not call SaveChanges; only changes already saved by the
            // adapter methods persist.
            _db.Dispose();
            _db = null;
        }
        private void GuardCheck()
        {
            if(_db == null)
            {
                // Thrown for any method that needs the context before Open() or after Close().
                throw new ArgumentNullException("Call Open() first to operate file and record.");
            }
        }

        #endregion  //Db Access Methods
        #region File Access Methods
        /// <summary>
        /// 打开(查询)一个文件
        /// </summary>
        /// <param name="connStr">连接字符串</param>
        /// <param name="wcxfPath">要导出的 wcxf 数据库文件文件名, 例如 'x:\data\a.sdf'</param>
        /// <param name="headerMD5">要导出(导入)的WCXF过滤参数的组成的md5值</param>
        /// <returns>WCXFFileItem, 如果找不到则返回 null</returns>
        public WCXFFile OpenFile(string connStr, string wcxfPath, string headerMD5)
        {
            GuardCheck();
            // Returns null instead of throwing when an argument is missing, matching GetFileID.
            if (string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(wcxfPath) || string.IsNullOrEmpty(headerMD5))
            {
                return null;
            }
            var fileName = Path.GetFileName(wcxfPath);
            var feature = Util.ToMD5(connStr + fileName);
            // When several rows match, the newest ImportTimeUTC wins, so a restarted job reuses
            // its latest row.
            var ret = _db.WCXFFileSet.Where(obj => 
                obj.FeatureMD5.Equals(feature) && 
                obj.FileName.Equals(wcxfPath) &&
                obj.MD5.Equals(headerMD5)).OrderByDescending(obj => obj.ImportTimeUTC).FirstOrDefault();
            return ret;
        }
        /// <summary>
        /// 创建或打开一个文件
        /// </summary>
        /// <param name="connStr">连接字符串</param>
        /// <param name="wcxfPath">要导出的 wcxf 数据库文件文件名, 例如 'x:\data\a.sdf'</param>
        /// <param name="headerMD5">要导出(导入)的WCXF过滤参数的组成的md5值</param>
        /// <returns>WCXFFileItem 类型, 这是数据项, 一定不是 null</returns> 
        public WCXFFile CreateOrOpenFile(string connStr, string wcxfPath, string headerMD5)
        {
            GuardCheck();
            // Despite the documented non-null result, missing arguments return null here.
            if(string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(wcxfPath) || string.IsNullOrEmpty(headerMD5))
            {
                return null;
            }
            // An existing row is returned unchanged; its completion flag and records are kept.
            var ret = OpenFile(connStr, wcxfPath, headerMD5);
            if(ret == null)
            {
                ret = new WCXFFile();
                ret.FileName = wcxfPath;
                ret.MD5 = headerMD5;
                var fileName = System.IO.Path.GetFileName(wcxfPath);
                var f = Util.ToMD5(connStr + fileName);
                ret.FeatureMD5 = f;
                _db.WCXFFileSet.Add(ret);
                // Saved at once so the new row gets its Id before records are attached to it.
                _db.SaveChanges();
            }
            return ret;
        }
        /// <summary>
        /// 开始导出文件
        /// </summary>
        /// <param name="file">在此文件上操作必须至少打开一次</param>
        public void WriteStart(WCXFFile file)
        {
            GuardCheck();
            // Marks the job as in progress and restamps its time, making it the newest match for
            // later lookups.
            file.IsCompleted = false;
            file.ImportTimeUTC = DateTime.UtcNow;
            _db.SaveChanges();
        }
        /// <summary>
        /// 这个函数用来删除指定文件中的所有 Record, 如果这个操作是
        /// 因为重新计算或恢复而开启的, 那么这个函数需要被调用
        /// </summary>
        /// <param name="file">在此文件上操作必须至少打开一次</param>
        public void CleanRecords(WCXFFile file)
        {
            // Copied to a list first, because removing from RecordSet while enumerating it would
            // throw.
            var cleanOnes = file.RecordSet.ToList();
            foreach(var it in cleanOnes)
            {
                // Removed from both the navigation set and the DbSet so the rows are deleted, not
                // just detached from the file.
                file.RecordSet.Remove(it);
                _db.WCXFRecordLogSet.Remove(it);
            }
            _db.SaveChanges();
        }
        /// <summary>
        /// 导出文件完成
        /// </summary>
        /// <param name="file">在此文件上操作必须至少打开一次</param>
        public void WriteEnd(WCXFFile file)
        {
            GuardCheck();
            // The row is deleted right after being flagged, so a finished job leaves no row and
            // GetFileID returns InvalidID for it.
            file.IsCompleted = true;
            _db.WCXFFileSet.Remove(file);
            _db.SaveChanges();
        }
        /// <summary>
        /// 保存文件的 AppSetting
        /// </summary>
        /// <typeparam name="T">任何 POCO 的对象类型</typeparam>
        /// <param name="file">在此文件上操作必须至少打开一次</param>
        /// <param name="appSetting">要保存的 POCO 对象</param>
        public void SaveAppSetting<T>(WCXFFile file, T appSetting) where T: class
        {
            GuardCheck();

            // The setting is stored as JSON text in WCXFFile.Setting and persisted at once.
            file.SetSetting<T>(appSetting);
            _db.SaveChanges();
        }
        /// <summary>
        /// 读取文件的 AppSetting
        /// </summary>
        /// <typeparam name="T">任何 POCO 的对象类型</typeparam>
        /// <param name="file">在此文件上操作必须至少打开一次</param>
        /// <returns>反序列化的 POCO 类型</returns>
        public T LoadAppSetting<T>(WCXFFile file) where T: class
        {
            // No database access is needed, since the setting is already on the loaded entity;
            // returns null when nothing was saved.
            return file.GetSetting<T>();
        }
        #endregion //File Access Methods
        #region Record Access Methods
       /// <summary>
        /// 判定是否跳过记录
        /// </summary>
        /// <param name="srcFile">在此文件上操作必须至少打开一次</param>
        /// <param name="rcdID">document unique id</param>
        /// <returns>判定字段</returns>
        public bool IsSkipRecord(WCXFFile srcFile, string rcdID)
        {
            GuardCheck();
            // Only records marked complete are skipped; a started but unfinished record is
            // exported again.
            var ret = srcFile.RecordSet.Any(obj => obj.OrigUniqueID.Equals(rcdID) && obj.IsComplete);
            return ret;
        }
        /// <summary>
        /// 创建或打开一个记录, 这个文件一定要已经打开(OpenFile, CreateOrOpenFile)
        /// </summary>
        /// <param name="srcFile">在此文件上操作必须至少打开一次</param>
        /// <param name="rcdID">要打开或创建的记录的 ID 字段</param>
        /// <returns>一定不是 null</returns>
        public WCXFRecord CreateOrGetRecord(WCXFFile srcFile, string rcdID)
        {
            GuardCheck();

            // SingleOrDefault relies on the unique (FileID, OrigUniqueID) index; duplicate IDs in
            // memory would make it throw.
            var ret = srcFile.RecordSet.SingleOrDefault(obj => obj.OrigUniqueID.Equals(rcdID));
            if (ret == null)
            {                
                ret = new WCXFRecord();
                ret.OrigUniqueID = rcdID;               
                srcFile.RecordSet.Add(ret);
                _db.WCXFRecordLogSet.Add(ret);
                // Saved immediately so the unique index rejects a duplicate ID here rather than
                // later.
                _db.SaveChanges();
            }
            return ret;
        }
        /// <summary>
        /// 开始导出 WCXF Document
        /// </summary>
        /// <param name="record">此记录必须合法, 即 CreateOrGetRecord 或 OpenRecord 后者返回的合法值</param>
        public void StartImportRecord(WCXFRecord record)
        {
            GuardCheck();
            // Restamped on every start, so the time reflects the latest attempt.
            record.ImportTimeUTC = DateTime.UtcNow;
            record.IsComplete = false;
            _db.SaveChanges();
        }
        /// <summary>
        /// 导出 WCXF Document 结束
        /// </summary>
        /// <param name="record">此记录必须合法, 即 StartImportRecord 调用提交字段</param>
        public void EndImportRecord(WCXFRecord record)
        {
            GuardCheck();
            // Once this is saved, IsSkipRecord treats the record as done on a resumed run.
            record.IsComplete = true;
            _db.SaveChanges();
        }
        #endregion //Record Access Methods
    }
}
