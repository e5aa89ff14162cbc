// Stand-in for SQL Server's place in EF6 (SqlClient's DbConfiguration defaults): registers SQLite
// (System.Data.SQLite + System.Data.SQLite.EF6) as the provider, with the schema creation SQL Server
// would supply. Hooked in by <entityFramework codeConfigurationType="SQLiteEF.SQLiteDbConfiguration, SQLiteEF">.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace SQLiteEF
{
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public const string InvariantName = "System.Data.SQLite";
        public const string EF6InvariantName = "System.Data.SQLite.EF6";

        /// <summary>How values are stored; the provider manifest token gets them too (SQLiteDatabaseServices).</summary>
        internal static readonly Dictionary<string, string> StoreDefaults = new Dictionary<string, string>
        {
            { "BinaryGUID", "False" },
            { "DateTimeFormatString", "yyyy-MM-dd HH:mm:ss.fffffff" },
        };

        static SQLiteDbConfiguration()
        {
            SQLiteConnection.Changed += ApplyDefaults;
        }

        /// <summary>
        /// Settings every connection gets unless its connection string names them (so connection
        /// strings can stay plain "Data Source=..."): GUIDs are kept as text, and dates in one
        /// fixed-width form, whatever their DateTimeKind, so they compare in order; foreign keys are
        /// enforced (with their cascades), as SQL Server always does; and a connection does not
        /// enlist in an ambient TransactionScope, since SQLite cannot hold one transaction over the
        /// several connections EF opens in a scope (the second would wait on the first's lock), so
        /// in a scope each statement commits by itself.
        /// </summary>
        private static void ApplyDefaults(object sender, ConnectionEventArgs e)
        {
            if (e.EventType != SQLiteConnectionEventType.ConnectionString) return;
            var options = (SortedList<string, string>)((object[])e.Data)[0];
            foreach (var setting in StoreDefaults)
            {
                if (!options.ContainsKey(setting.Key)) options[setting.Key] = setting.Value;
            }
            if (!options.ContainsKey("Foreign Keys")) options["Foreign Keys"] = "True";
            if (!options.ContainsKey("Enlist")) options["Enlist"] = "False";
        }

        public SQLiteDbConfiguration()
        {
            RegisterDbProviderFactories();

            var services = new SQLiteDatabaseServices(
                (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));

            SetProviderFactory(InvariantName, SQLiteFactory.Instance);
            SetProviderFactory(EF6InvariantName, SQLiteProviderFactory.Instance);
            SetProviderServices(InvariantName, services);
            SetProviderServices(EF6InvariantName, services);
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
            SetMigrationSqlGenerator(InvariantName, () => new SQLiteMigrationSqlGenerator());
            SetMigrationSqlGenerator(EF6InvariantName, () => new SQLiteMigrationSqlGenerator());
            SetTableExistenceChecker(InvariantName, new SQLiteTableExistenceChecker());
            SetTableExistenceChecker(EF6InvariantName, new SQLiteTableExistenceChecker());
        }

        /// <summary>
        /// Adds both invariants to this process's DbProviderFactories table when no
        /// &lt;system.data&gt; entry gives them, so DbProviderFactories.GetFactory finds SQLite too.
        /// The table is the framework's own (its private GetProviderTable), read once from config.
        /// </summary>
        private static void RegisterDbProviderFactories()
        {
            var method = typeof(DbProviderFactories).GetMethod("GetProviderTable", BindingFlags.NonPublic | BindingFlags.Static);
            var table = method == null ? null : method.Invoke(null, null) as DataTable;
            if (table == null) return;

            lock (table)
            {
                AddFactoryRow(table, "SQLite Data Provider", InvariantName, typeof(SQLiteFactory));
                AddFactoryRow(table, "SQLite Data Provider (Entity Framework 6)", EF6InvariantName, typeof(SQLiteProviderFactory));
            }
        }

        private static void AddFactoryRow(DataTable table, string name, string invariant, Type factoryType)
        {
            foreach (DataRow row in table.Rows)
            {
                if (string.Equals(row["InvariantName"] as string, invariant, StringComparison.OrdinalIgnoreCase)) return;
            }
            table.Rows.Add(name, name, invariant, factoryType.AssemblyQualifiedName);
        }
    }

    /// <summary>
    /// Mono's DbProviderFactories.GetFactory(DbConnection) returns null, so the factory is taken from
    /// the connection itself.
    /// </summary>
    public class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
    {
        private static readonly PropertyInfo FactoryProperty =
            typeof(DbConnection).GetProperty("DbProviderFactory", BindingFlags.Instance | BindingFlags.NonPublic);

        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            if (connection is SQLiteConnection) return SQLiteFactory.Instance;
            return (DbProviderFactory)FactoryProperty.GetValue(connection, null);
        }
    }
}
