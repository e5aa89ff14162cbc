// Stand-in for SQL Server's table check used by EF6's database initializers: tells whether any table
// of a model is already in the SQLite file, so a database shared by several contexts gets each
// context's tables.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace SQLiteEF
{
    public class SQLiteTableExistenceChecker : TableExistenceChecker
    {
        public override bool AnyModelTableExistsInDatabase(ObjectContext context, DbConnection connection, IEnumerable<EntitySet> modelTables, string edmMetadataContextTableName)
        {
            var names = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            bool opened = false;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                opened = true;
            }
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read()) names.Add(reader.GetString(0));
                    }
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
            return modelTables.Any(t => names.Contains(GetTableName(t))) || names.Contains(edmMetadataContextTableName);
        }
    }
}
