// Stand-in for SQL Server Compact's EF6 provider (EntityFramework.SqlServerCompact, not served):
// registered in <entityFramework><providers> under "System.Data.SqlServerCe.4.0", it hands every
// request on to the configured SQLite provider (stubs/SQLiteEF), with the SQLite connection and
// commands inside the stand-in's own.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        private const string SQLiteInvariantName = "System.Data.SQLite";

        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private static DbProviderServices SQLite
        {
            get { return DbConfiguration.DependencyResolver.GetService<DbProviderServices>(SQLiteInvariantName); }
        }

        private static DbConnection Unwrap(DbConnection connection)
        {
            var ce = connection as SqlCeConnection;
            return ce == null ? connection : ce.Inner;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new Definition(SQLite.CreateCommandDefinition(providerManifest, commandTree));
        }

        public override DbCommandDefinition CreateCommandDefinition(DbCommand prototype)
        {
            return new Definition(SQLite.CreateCommandDefinition(((SqlCeCommand)prototype).Inner));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return SQLite.GetProviderManifestToken(Unwrap(connection));
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SQLite.GetProviderManifest(manifestToken);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return SQLite.DatabaseExists(Unwrap(connection), commandTimeout, storeItemCollection);
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLite.CreateDatabase(Unwrap(connection), commandTimeout, storeItemCollection);
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLite.DeleteDatabase(Unwrap(connection), commandTimeout, storeItemCollection);
        }

        /// <summary>Schema creation (migration SQL, table check) is SQLite's.</summary>
        public override object GetService(Type type, object key)
        {
            if (SqlCeProviderFactory.InvariantName.Equals(key) && (type == typeof(Func<MigrationSqlGenerator>) || type == typeof(TableExistenceChecker)))
            {
                return DbConfiguration.DependencyResolver.GetService(type, SQLiteInvariantName);
            }
            return base.GetService(type, key);
        }

        private sealed class Definition : DbCommandDefinition
        {
            private readonly DbCommandDefinition _inner;

            public Definition(DbCommandDefinition inner)
            {
                _inner = inner;
            }

            public override DbCommand CreateCommand()
            {
                return new SqlCeCommand(_inner.CreateCommand());
            }
        }
    }
}
