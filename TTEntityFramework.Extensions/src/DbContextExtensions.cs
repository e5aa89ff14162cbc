using System;
using System.Collections.Generic;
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
        /// databases whose tables were made without them. An index that exists already is left
        /// as it is.
        /// </summary>
        public static void CreateCustomIndexes(this DbContext context)
        {
            var metadata = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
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
                    var columns = index.Value.OrderBy(c => c.Item1).Select(c => "[" + c.Item2 + "]");
                    string sql = string.Format("CREATE {0}INDEX [{1}] ON [{2}] ({3})",
                        index.Value.Any(c => c.Item3) ? "UNIQUE " : "", index.Key, tableName, string.Join(", ", columns));
                    try
                    {
                        context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sql);
                    }
                    catch (Exception)
                    {
                        // The index exists already.
                    }
                }
            }
        }
    }
}
