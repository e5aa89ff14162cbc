// Stand-in for EF6's SqlServerMigrationSqlGenerator: turns migration operations (those of code-based
// migrations and of schema creation from a model) into SQLite statements. Schema names ("dbo.") are
// dropped, index names are made unique per database, foreign keys go into CREATE TABLE, and rowversion
// columns get a value that triggers change on every insert and update.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SQLiteEF
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        private List<MigrationStatement> _statements;
        private List<AddForeignKeyOperation> _inlineForeignKeys;

        /// <summary>
        /// The provider manifest token is not read, so every server version gets the same SQL; SQL
        /// Server's generator uses the token to choose its SQL.
        /// </summary>
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var created = new HashSet<string>(operations.OfType<CreateTableOperation>().Select(o => TableName(o.Name)), StringComparer.OrdinalIgnoreCase);
            _inlineForeignKeys = operations.OfType<AddForeignKeyOperation>().Where(o => created.Contains(TableName(o.DependentTable))).ToList();
            _statements = new List<MigrationStatement>();

            foreach (var operation in operations)
            {
                // DROP TABLE and DROP INDEX carry IF EXISTS, so a table or index that is already
                // gone is no error here, unlike SQL Server's generator, whose plain DROP fails on
                // one.
                if (operation is CreateTableOperation) Generate((CreateTableOperation)operation);
                else if (operation is DropTableOperation) Add("DROP TABLE IF EXISTS " + Quote(TableName(((DropTableOperation)operation).Name)));
                else if (operation is RenameTableOperation) Generate((RenameTableOperation)operation);
                else if (operation is AddColumnOperation) Generate((AddColumnOperation)operation);
                else if (operation is DropColumnOperation) Generate((DropColumnOperation)operation);
                else if (operation is RenameColumnOperation) Generate((RenameColumnOperation)operation);
                else if (operation is CreateIndexOperation) Generate((CreateIndexOperation)operation);
                else if (operation is DropIndexOperation) Add("DROP INDEX IF EXISTS " + Quote(IndexName(((DropIndexOperation)operation).Table, ((DropIndexOperation)operation).Name)));
                else if (operation is HistoryOperation) Generate((HistoryOperation)operation);
                else if (operation is SqlOperation) Add(((SqlOperation)operation).Sql.Replace("[dbo].", "").Replace("dbo.", ""), ((SqlOperation)operation).SuppressTransaction);
                // Foreign keys of tables made in this batch are written into CREATE TABLE; SQLite can
                // neither add nor drop one later, nor change a column's type (its columns are not
                // typed), so AddForeignKey on an older table, DropForeignKey, AlterColumn, primary key
                // changes and the like have nothing to do here.
            }
            return _statements;
        }

        private void Generate(CreateTableOperation operation)
        {
            string table = TableName(operation.Name);
            var keyColumns = operation.PrimaryKey == null ? new List<string>() : operation.PrimaryKey.Columns.ToList();
            var lines = new List<string>();
            foreach (var column in operation.Columns)
            {
                bool autoKey = keyColumns.Count == 1 && keyColumns[0] == column.Name && column.IsIdentity
                    && (column.Type == PrimitiveTypeKind.Int64 || column.Type == PrimitiveTypeKind.Int32 || column.Type == PrimitiveTypeKind.Int16);
                lines.Add(autoKey ? Quote(column.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL" : ColumnDefinition(column, false));
            }
            if (keyColumns.Count > 0 && !lines.Any(l => l.Contains(" PRIMARY KEY AUTOINCREMENT")))
            {
                lines.Add("PRIMARY KEY (" + string.Join(", ", keyColumns.Select(Quote)) + ")");
            }
            foreach (var fk in _inlineForeignKeys.Where(f => string.Equals(TableName(f.DependentTable), table, StringComparison.OrdinalIgnoreCase)))
            {
                lines.Add("FOREIGN KEY (" + string.Join(", ", fk.DependentColumns.Select(Quote)) + ") REFERENCES "
                    + Quote(TableName(fk.PrincipalTable)) + " (" + string.Join(", ", fk.PrincipalColumns.Select(Quote)) + ")"
                    + (fk.CascadeDelete ? " ON DELETE CASCADE" : ""));
            }
            Add("CREATE TABLE " + Quote(table) + " (\n    " + string.Join(",\n    ", lines) + "\n)");
            foreach (var column in operation.Columns.Where(IsRowVersion)) AddRowVersionTriggers(table, column.Name);
        }

        private void Generate(RenameTableOperation operation)
        {
            string newName = TableName(operation.NewName);
            Add("ALTER TABLE " + Quote(TableName(operation.Name)) + " RENAME TO " + Quote(newName));
        }

        private void Generate(AddColumnOperation operation)
        {
            string table = TableName(operation.Table);
            Add("ALTER TABLE " + Quote(table) + " ADD COLUMN " + ColumnDefinition(operation.Column, true));
            if (IsRowVersion(operation.Column))
            {
                Add("UPDATE " + Quote(table) + " SET " + Quote(operation.Column.Name) + " = randomblob(8)");
                AddRowVersionTriggers(table, operation.Column.Name);
            }
        }

        private void Generate(DropColumnOperation operation)
        {
            string table = TableName(operation.Table);
            // SQLite refuses to drop an indexed column or one a trigger names: those go first.
            Add("DROP TRIGGER IF EXISTS " + Quote(table + "_" + operation.Name + "_insert"));
            Add("DROP TRIGGER IF EXISTS " + Quote(table + "_" + operation.Name + "_update"));
            Add("ALTER TABLE " + Quote(table) + " DROP COLUMN " + Quote(operation.Name));
        }

        private void Generate(RenameColumnOperation operation)
        {
            Add("ALTER TABLE " + Quote(TableName(operation.Table)) + " RENAME COLUMN " + Quote(operation.Name) + " TO " + Quote(operation.NewName));
        }

        private void Generate(CreateIndexOperation operation)
        {
            Add("CREATE " + (operation.IsUnique ? "UNIQUE " : "") + "INDEX " + Quote(IndexName(operation.Table, operation.Name))
                + " ON " + Quote(TableName(operation.Table)) + " (" + string.Join(", ", operation.Columns.Select(Quote)) + ")");
        }

        /// <summary>Writes the rows of the migrations history table as plain INSERT/DELETE statements.</summary>
        private void Generate(HistoryOperation operation)
        {
            foreach (var tree in operation.CommandTrees)
            {
                string table = TableName(((DbScanExpression)tree.Target.Expression).Target);
                var insert = tree as DbInsertCommandTree;
                if (insert != null)
                {
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    Add("INSERT INTO " + Quote(table) + " (" + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)))
                        + ") VALUES (" + string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value))) + ")");
                    continue;
                }
                var delete = tree as DbDeleteCommandTree;
                if (delete != null)
                {
                    Add("DELETE FROM " + Quote(table) + " WHERE " + Predicate(delete.Predicate));
                }
            }
        }

        private static string Predicate(DbExpression expression)
        {
            var and = expression as DbAndExpression;
            if (and != null) return "(" + Predicate(and.Left) + " AND " + Predicate(and.Right) + ")";
            var comparison = (DbComparisonExpression)expression;
            return Quote(((DbPropertyExpression)comparison.Left).Property.Name) + " = " + Literal(((DbConstantExpression)comparison.Right).Value);
        }

        private string ColumnDefinition(ColumnModel column, bool toExistingRows)
        {
            var sql = new StringBuilder(Quote(column.Name) + " " + StoreType(column));
            if (column.IsNullable == false) sql.Append(" NOT NULL");
            if (IsRowVersion(column))
            {
                sql.Append(" DEFAULT X'0000000000000000'");
            }
            else if (column.DefaultValue != null)
            {
                sql.Append(" DEFAULT " + Literal(column.DefaultValue));
            }
            else if (toExistingRows && column.IsNullable == false && !column.IsIdentity)
            {
                // A NOT NULL column added to existing rows needs a value (SQL Server's migrations
                // give the type's zero value the same way).
                sql.Append(" DEFAULT " + ZeroValue(column.Type));
            }
            if (column.Type == PrimitiveTypeKind.String) sql.Append(" COLLATE NOCASE");
            return sql.ToString();
        }

        /// <summary>The value of a rowversion column changes on every insert and update of its row.</summary>
        private void AddRowVersionTriggers(string table, string column)
        {
            string set = " FOR EACH ROW BEGIN UPDATE " + Quote(table) + " SET " + Quote(column) + " = randomblob(8) WHERE rowid = NEW.rowid; END";
            Add("CREATE TRIGGER " + Quote(table + "_" + column + "_insert") + " AFTER INSERT ON " + Quote(table) + set);
            Add("CREATE TRIGGER " + Quote(table + "_" + column + "_update") + " AFTER UPDATE ON " + Quote(table) + set);
        }

        private static bool IsRowVersion(ColumnModel column)
        {
            return column.IsTimestamp || string.Equals(column.StoreType, "rowversion", StringComparison.OrdinalIgnoreCase)
                || string.Equals(column.StoreType, "timestamp", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Column types as System.Data.SQLite's EF6 provider manifest names them.</summary>
        private static string StoreType(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.Binary: return "blob";
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.SByte: return "smallint";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "integer";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.Decimal: return "decimal(" + (column.Precision ?? 18) + ", " + (column.Scale ?? 2) + ")";
                case PrimitiveTypeKind.DateTime:
                case PrimitiveTypeKind.DateTimeOffset:
                case PrimitiveTypeKind.Time: return "datetime";
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.String:
                    string type = column.IsUnicode == false ? "varchar" : "nvarchar";
                    return column.MaxLength.HasValue && column.MaxLength.Value < int.MaxValue ? type + "(" + column.MaxLength.Value + ")" : type;
                default: return "blob";
            }
        }

        private static string ZeroValue(PrimitiveTypeKind type)
        {
            switch (type)
            {
                case PrimitiveTypeKind.String: return "''";
                case PrimitiveTypeKind.Binary: return "X''";
                case PrimitiveTypeKind.Guid: return "'" + Guid.Empty + "'";
                case PrimitiveTypeKind.DateTime:
                case PrimitiveTypeKind.DateTimeOffset:
                case PrimitiveTypeKind.Time: return Literal(DateTime.MinValue);
                default: return "0";
            }
        }

        /// <summary>A constant as SQLite text, in the forms System.Data.SQLite reads back (GUIDs and dates as SQLiteDbConfiguration stores them).</summary>
        private static string Literal(object value)
        {
            if (value == null) return "NULL";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is byte[]) return "X'" + BitConverter.ToString((byte[])value).Replace("-", "") + "'";
            if (value is Guid) return "'" + value + "'";
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is DateTime) return "'" + ((DateTime)value).ToString(SQLiteDbConfiguration.StoreDefaults["DateTimeFormatString"], CultureInfo.InvariantCulture) + "'";
            if (value is DateTimeOffset) return Literal(((DateTimeOffset)value).UtcDateTime);
            if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string TableName(EntitySetBase set)
        {
            MetadataProperty table;
            return set.MetadataProperties.TryGetValue("Table", false, out table) && table.Value != null ? (string)table.Value : set.Name;
        }

        /// <summary>SQLite has no schemas: "dbo.rm_reg_data" is the table rm_reg_data.</summary>
        private static string TableName(string name)
        {
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        /// <summary>SQL Server names indexes per table, SQLite per database: the table's name goes in front.</summary>
        private static string IndexName(string table, string index)
        {
            return TableName(table) + "_" + index;
        }

        private static string Quote(string name)
        {
            return "[" + name + "]";
        }

        private void Add(string sql, bool suppressTransaction = false)
        {
            _statements.Add(new MigrationStatement { Sql = sql, SuppressTransaction = suppressTransaction, BatchTerminator = ";" });
        }
    }
}
