// Stand-in for System.Data.SqlServerCe.SqlCeProviderFactory (SQL Server Compact, not served): the
// ADO.NET factory of the stand-in connection, registered in <system.data><DbProviderFactories> under
// SQL Server Compact's invariant name "System.Data.SqlServerCe.4.0".
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public const string InvariantName = "System.Data.SqlServerCe.4.0";

        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() { return new SqlCeConnection(); }
        public override DbCommand CreateCommand() { return new SqlCeCommand(); }
        public override DbParameter CreateParameter() { return new SQLiteParameter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new SqlCeConnectionStringBuilder(); }
    }
}
