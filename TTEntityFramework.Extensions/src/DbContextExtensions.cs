using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace TTEntityFramework.Extensions
{
    /// <summary>
    /// Raw SQL on the table an entity type is mapped to. The SQL text after the table name takes
    /// its values as {0}, {1}, ... which are sent as parameters.
    /// </summary>
    public static class DbContextExtensions
    {
        /// <summary>
        /// Runs "UPDATE [table] " + sql, e.g. TTUpdate(typeof(X), "set A = A + {0} where B > {1}", 2, 5),
        /// and returns the number of rows changed.
        /// </summary>
        public static int TTUpdate(this DbContext context, Type entityType, string sql, params object[] args)
        {
            string table = DbMappingHelper.GetTableName(context, entityType);
            return context.Database.ExecuteSqlCommand("UPDATE [" + table + "] " + sql, args);
        }

        /// <summary>
        /// Runs "DELETE FROM [table] " + whereSql and returns the number of rows deleted.
        /// </summary>
        public static int TTDelete(this DbContext context, Type entityType, string whereSql, params object[] args)
        {
            string table = DbMappingHelper.GetTableName(context, entityType);
            return context.Database.ExecuteSqlCommand("DELETE FROM [" + table + "] " + whereSql, args);
        }

        /// <summary>
        /// Creates the indexes the model declares with [Index] on the tables of the context, for
        /// databases whose tables were made without them. A declared index is left out when the
        /// table has an index of that name (plain or "&lt;table&gt;_&lt;index&gt;", as databases that
        /// name indexes per database have it) or on the same columns; a new one gets the second name.
        /// </summary>
        public static void CreateCustomIndexes(this DbContext context)
        {
            var metadata = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var existing = GetExistingIndexes(context);
            foreach (var table in metadata.GetItems<EntityContainer>(DataSpace.SSpace).SelectMany(c => c.EntitySets))
            {
                string tableName = (string)table.MetadataProperties["Table"].Value ?? table.Name;
                var indexes = new Dictionary<string, List<Tuple<int, string, bool>>>();
                foreach (var column in table.ElementType.Properties)
                {
                    var annotation = column.MetadataProperties
                        .Where(p => p.Name.EndsWith(":" + IndexAnnotation.AnnotationName))
                        .Select(p => p.Value as IndexAnnotation)
                        .FirstOrDefault(a => a != null);
                    if (annotation == null)
                        continue;
                    foreach (IndexAttribute index in annotation.Indexes)
                    {
                        string name = index.Name ?? ("IX_" + column.Name);
                        if (!indexes.ContainsKey(name))
                            indexes[name] = new List<Tuple<int, string, bool>>();
                        indexes[name].Add(Tuple.Create(index.Order, column.Name, index.IsUnique));
                    }
                }

                foreach (var index in indexes)
                {
                    var columns = index.Value.OrderBy(c => c.Item1).Select(c => c.Item2).ToList();
                    string key = tableName + "(" + string.Join(",", columns) + ")";
                    if (existing.Contains(key.ToLowerInvariant())
                        || existing.Contains((tableName + ":" + index.Key).ToLowerInvariant())
                        || existing.Contains((tableName + ":" + tableName + "_" + index.Key).ToLowerInvariant()))
                        continue;

                    string sql = string.Format("CREATE {0}INDEX [{1}_{2}] ON [{1}] ({3})",
                        index.Value.Any(c => c.Item3) ? "UNIQUE " : "", tableName, index.Key,
                        string.Join(", ", columns.Select(c => "[" + c + "]")));
                    context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sql);
                    existing.Add(key.ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// "table:name" and "table(col1,col2)" (lower case) of every index in the database, from
        /// the connection's Indexes and IndexColumns schema collections.
        /// </summary>
        private static HashSet<string> GetExistingIndexes(DbContext context)
        {
            var result = new HashSet<string>();
            DbConnection connection = context.Database.Connection;
            bool opened = false;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                opened = true;
            }
            try
            {
                foreach (DataRow row in connection.GetSchema("Indexes").Rows)
                {
                    result.Add((Convert.ToString(row["TABLE_NAME"]) + ":" + Convert.ToString(row["INDEX_NAME"])).ToLowerInvariant());
                }

                DataTable schema = connection.GetSchema("IndexColumns");
                var rows = schema.Rows.Cast<DataRow>()
                    .GroupBy(r => Convert.ToString(r["TABLE_NAME"]) + "\0" + Convert.ToString(r["INDEX_NAME"]));
                foreach (var index in rows)
                {
                    var first = index.First();
                    var columns = index.OrderBy(r => Convert.ToInt32(r["ORDINAL_POSITION"])).Select(r => Convert.ToString(r["COLUMN_NAME"]));
                    result.Add((Convert.ToString(first["TABLE_NAME"]) + "(" + string.Join(",", columns) + ")").ToLowerInvariant());
                }
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
            return result;
        }
    }
}
