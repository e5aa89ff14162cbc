// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact, not served): the database
// file is an SQLite file, opened through System.Data.SQLite; "Read Only" file mode opens it read-only
// and the retry timeout becomes SQLite's busy timeout. Commands and transactions are SQLite's.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        public SqlCeConnection()
        {
            Inner = new SQLiteConnection();
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public SqlCeConnection(string connectionString)
            : this()
        {
            ConnectionString = connectionString;
        }

        internal SQLiteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                var ce = new SqlCeConnectionStringBuilder(value ?? string.Empty);
                // Only the data source, "Read Only" file mode and retry timeout carry over; any
                // other SQL Server Compact setting in the string is dropped.
                var lite = new SQLiteConnectionStringBuilder { DataSource = ce.DataSource };
                if (string.Equals(ce.FileMode, "Read Only", StringComparison.OrdinalIgnoreCase)) lite.ReadOnly = true;
                if (ce.FileAccessRetryTimeout > 0) lite.BusyTimeout = ce.FileAccessRetryTimeout * 1000;
                Inner.ConnectionString = lite.ToString();
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        protected override DbProviderFactory DbProviderFactory { get { return SqlCeProviderFactory.Instance; } }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(Inner.CreateCommand()) { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
