// Part of the SQLite replacement of SQL Server (see the README): EF's default connection factory
// for this tool. A SQL Server connection string is read as a server that names the data folder and
// an initial catalog that names the database file in it; logins do not apply to SQLite.
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.IO;

namespace TTDbConfiger.DbModel
{
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var sql = new SqlConnectionStringBuilder(nameOrConnectionString);
            var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            conn.ConnectionString = new DbConnectionStringBuilder { { "Data Source", Path.Combine(sql.DataSource, sql.InitialCatalog + ".db") } }.ToString();
            return conn;
        }
    }
}
