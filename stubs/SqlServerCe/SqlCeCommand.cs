// Stand-in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact, not served): an SQLite
// command that answers to the SqlCeConnection it runs on.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        private SqlCeConnection _connection;

        public SqlCeCommand()
            : this(new SQLiteCommand())
        {
        }

        internal SqlCeCommand(DbCommand inner)
        {
            Inner = inner;
        }

        internal DbCommand Inner { get; private set; }

        public override string CommandText { get { return Inner.CommandText; } set { Inner.CommandText = value; } }
        public override int CommandTimeout { get { return Inner.CommandTimeout; } set { Inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return Inner.CommandType; } set { Inner.CommandType = value; } }
        public override bool DesignTimeVisible { get { return Inner.DesignTimeVisible; } set { Inner.DesignTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return Inner.UpdatedRowSource; } set { Inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return Inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (SqlCeConnection)value;
                Inner.Connection = _connection == null ? null : _connection.Inner;
            }
        }

        /// <summary>
        /// Transactions are SQLite's own, not SqlCeTransaction objects: both the getter and the
        /// setter pass straight through to the SQLite command.
        /// </summary>
        protected override DbTransaction DbTransaction { get { return Inner.Transaction; } set { Inner.Transaction = value; } }

        public override void Cancel() { Inner.Cancel(); }
        public override int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Inner.ExecuteScalar(); }
        public override void Prepare() { Inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return Inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Inner.ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
