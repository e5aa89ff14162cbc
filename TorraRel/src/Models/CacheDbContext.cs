using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.IO;

namespace TorraRel.Models
{
    /// <summary>
    /// Entity Framework context over an encrypted SQL Server Compact file in the user's temp
    /// folder, exposing the cached entry and cached file tables. The static constructor drops and
    /// recreates the database whenever the model changes, so any schema edit to CachedEntry or
    /// CachedFile discards the cached data. Each instance opens its own connection from
    /// GetDbConnection and owns it.
    /// </summary>
    public class CacheDbContext : DbContext
    {
        /// <summary>
        /// Static constructor
        /// </summary>
        static CacheDbContext()
        {
            System.Data.Entity.Database.SetInitializer<CacheDbContext>(new DropCreateDatabaseIfModelChanges<CacheDbContext>());
        }
        public CacheDbContext()
            : base(GetDbConnection(), true)
        {
        }

        public DbSet<CachedEntry> CachedEntrySet
        {
            get; set;
        }

        public DbSet<CachedFile> CachedFileSet
        {
            get; set;
        }

        internal static DbConnection GetDbConnection()
        {
            SqlCeConnectionStringBuilder sb = new SqlCeConnectionStringBuilder();
            sb.Encrypt = true;
            sb.Password = "<cache-db-password>";
            // Waits up to 20 seconds for file access; with Exclusive mode only one process can
            // hold the file open.
            sb.FileAccessRetryTimeout = 20;
            sb.FileMode = "Exclusive";
            string tempPath = System.IO.Path.GetTempPath();
            string filePath = System.IO.Path.Combine(tempPath, "wcactimp_cache.sdf");
            sb.DataSource = filePath;
            string str = sb.ToString();
            SqlCeConnection conn = new SqlCeConnection(str);
            return conn;
        }

    }

}
