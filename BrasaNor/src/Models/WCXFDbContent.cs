/*
 * An Entity Framework context over a SQL Server Compact file that holds key/value info rows, file
 * entries and their records. Each instance builds its own connection through GetConnection, which
 * resolves the database path from configuration. The static constructor registers an initializer
 * that drops and recreates the database whenever the model changes, and then seeds the version and
 * creation time. DbVersion and DbCreatedTimeUTC read and write DbInfo rows, and their setters only
 * stage changes until SaveChanges is called.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Data.SqlServerCe;
using System.Data.Common;
using log4net;
using System.Reflection;

namespace BrasaNor.Models
{
    public class WCXFDbContent : DbContext
    {
        #region db open function
        private const string kDbDefaultName = "wcxfLog";
        private const string kDbExt = "sdf";
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 如果不介入这个过程, 那么这个数据库会自动创建, 并且进行升级
        /// </summary>
        public DbSet<DbInfo> DbInfoSet { get; set; }
        /// <summary>
        /// 这个集合表达的含义就是类似一个文件夹, 那么所有需要导出的 WCXF Document 都根据唯一 id 组成此集合
        /// </summary>
        public DbSet<WCXFRecord> WCXFRecordLogSet { get; set; }
        /// <summary>
        /// 这里保存的是一个文件, 例如 ab.sdf 的第一次 uuid id = 12345678
        /// </summary>
        public DbSet<WCXFFile> WCXFFileSet { get; set; }
        /// <summary>
        /// 构造静态的 log
        /// </summary>
        static WCXFDbContent()
        {
            // A static constructor runs once, before the first instance is built, so the
            // initializer is in place before any context touches the database.
            Database.SetInitializer<WCXFDbContent>(new WCXFDbContentInitializer());

        }
        /// <summary>
        /// 这个函数用来获取目录的完整路径信息
        /// </summary>
        /// <param name="option">传入选项</param>
        /// <returns>返回路径名称</returns>
        static string GetFolderPath(Environment.SpecialFolder option)
        {
            // Combines the special folder with the entry assembly's name and creates that
            // directory if needed, for example LocalApplicationData plus the entry assembly name.
            string strAppDir = Environment.GetFolderPath(option);
            string strName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            string strAppPath = Path.Combine(strAppDir, strName);
            Directory.CreateDirectory(strAppPath);
            return strAppPath;
        }


        /// <summary>
        /// 获得数据库的描述(包括文件名字和连接字符, 以及本地路径)
        /// </summary>
        static DbConnection GetConnection(bool isReadOnly)
        {
            // An absent "WCXFDbContent" app setting falls back to the default name. Either way,
            // the extension is then forced to .sdf.
            string fileName = ConfigurationManager.AppSettings["WCXFDbContent"];
            if (fileName == null)
            {
                fileName = kDbDefaultName + "." + kDbExt;   //"wcxfLog.sdf"
            }

            // 确保结尾是  .sdf
            fileName = Path.ChangeExtension(fileName, kDbExt);

            // These are placeholder tokens that a configured name may contain, and they are used
            // as they stand. Only the first token found is replaced.
            var pathList = new[]
            {
                Tuple.Create<string, Environment.SpecialFolder>(@"%LocalAppData%", Environment.SpecialFolder.LocalApplicationData),
                Tuple.Create<string, Environment.SpecialFolder>(@"%CommomAppData%", Environment.SpecialFolder.CommonApplicationData),
                Tuple.Create<string, Environment.SpecialFolder>(@"%AppData%", Environment.SpecialFolder.ApplicationData),
                Tuple.Create<string, Environment.SpecialFolder>(@"%MyDocuments%", Environment.SpecialFolder.Personal)
            };
            bool isSucc = false;
            // Both the name and the tokens are lowercased, so matching ignores case. The rest of
            // the configured path is lowercased too.
            fileName = fileName.ToLowerInvariant();
            foreach(var v in pathList)
            {
                string itRe = v.Item1.ToLowerInvariant();
                // For example, "%AppData%\logs\x.sdf" matches the third token and becomes the
                // ApplicationData folder, then the assembly-name folder, then "logs\x.sdf".
                isSucc = fileName.IndexOf(itRe) != -1;
                if (isSucc)
                {
                    // 找到一个合适的扩展
                    fileName = fileName.Replace(itRe, GetFolderPath(v.Item2));
                    break;
                }
            }
            // A name with no token goes under the LocalApplicationData folder. For example, the
            // default becomes that folder, then the assembly-name folder, then "wcxflog.sdf". An
            // absolute configured path is left as is by Path.Combine.
            if (!isSucc)
            {
                // 如果没有任何一个被 replace, 那么加入缺省路径作为存储途径
                var it = pathList[0];
                var defFolder = GetFolderPath(it.Item2);
                fileName = Path.Combine(defFolder, fileName);
            }
            // 创建上层目录
            var direName = Path.GetDirectoryName(fileName);
            // The configured name may include subfolders beyond the resolved base folder, so the
            // parent directory is created here as well.
            if (!Directory.Exists(direName))
            {
                Directory.CreateDirectory(direName);
            }
            SqlCeConnectionStringBuilder sb = new SqlCeConnectionStringBuilder();
            sb.DataSource = fileName;
            // Read-only mode opens the file without writing to it and sends the engine's temporary
            // files to the user temp folder.
            if (isReadOnly)
            {
                // http://msdn.microsoft.com/en-us/library/bb896272.aspx
                sb.FileMode = "Read Only";
                sb.TempFilePath = Path.GetTempPath();
            }
            // The connection is returned unopened. The base constructor is passed true, so the
            // context owns the connection and disposes of it.
            SqlCeConnection c = new SqlCeConnection(sb.ToString());
            return c; 
        }
        #endregion

        /// <summary>
        /// 构造一个写入的 DBContext
        /// </summary>
        public WCXFDbContent()
            : this(false)
        {
        }
        /// <summary>
        /// 构造DBContext
        /// </summary>
        /// <param name="isReadOnly">如果打开只读标志，那么要打开数据库的副本</param>
        public WCXFDbContent(bool isReadOnly)
            : base(GetConnection(isReadOnly), true)
        {
        }
        /// <summary>
        /// 这个函数用来加入数据库信息的 key 和 Value, 如果关键字存在则会进行更新
        /// </summary>
        /// <typeparam name="T">可序列化的类型</typeparam>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        void SetDbInfo<T>(string key, T value)
        {
            // SingleOrDefault queries the database for this key, and the unique index on Key
            // allows at most one match.
            var db = DbInfoSet.SingleOrDefault(cc => cc.Key.Equals(key));
            if(db == null)
            {
                db = new DbInfo(key);
                DbInfoSet.Add(db);
            }
            // The value is stored as JSON, so it must serialize within 256 characters.
            db.SetValue<T>(value);
        }
        /// <summary>
        /// 这个函数用来根据关键字读取数据
        /// </summary>
        /// <typeparam name="T">可序列化的结构类型</typeparam>
        /// <param name="key">键</param>
        /// <returns>值</returns>
        T GetDbInfo<T>(string key)
        {
            var db = DbInfoSet.SingleOrDefault(cc => cc.Key.Equals(key));
            if(db == null)
            {
                // If the key is missing, the default is returned, so an unseeded database reports
                // version 0.
                return default(T);
            }
            return db.GetValue<T>();
        }
        /// <summary>
        /// 访问此库的访问版本号. 版本号用整数表达. 
        /// </summary>
        public int DbVersion
        {
            get
            {
                return GetDbInfo<int>(DbInfo.KeyVersion);
            }
            internal set
            {
                SetDbInfo<int>(DbInfo.KeyVersion, value);
            }
        }
        /// <summary>
        /// 写入本数据库的创建时间
        /// </summary>
        public DateTime DbCreatedTimeUTC
        {
            get
            {
                return GetDbInfo<DateTime>(DbInfo.KeyCreatedTime);
            }
            internal set
            {
                SetDbInfo<DateTime>(DbInfo.KeyCreatedTime, value);
            }
        }
    }
    /// <summary>
    /// 仅仅实现对于 WCXFDbContent 类型的默认数据的构造和种子函数
    /// </summary>
    public class WCXFDbContentInitializer : DropCreateDatabaseIfModelChanges <WCXFDbContent>
    {
        protected override void Seed(WCXFDbContent context)
        {
            // Seed runs only after the initializer creates or recreates the database. After a
            // model change, earlier file and record rows are gone, and the version is reset to
            // 101.
            context.DbVersion = 101;
            context.DbCreatedTimeUTC = DateTime.UtcNow;
            // The property setters only stage the DbInfo rows, so SaveChanges is what writes them.
            context.SaveChanges();
            base.Seed(context);
        }
    }
}
