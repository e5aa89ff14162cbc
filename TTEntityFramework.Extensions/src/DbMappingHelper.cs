/*
 * Finds where an entity class is stored by walking the EF6 metadata. The CLR type leads to its
 * object-space type, and that to the conceptual type of the same name. That in turn leads to the
 * one set mapping whose element type is it or an ancestor, and finally to a type mapping and its
 * first fragment. GetTableName and GetColumnName each run this lookup again on every call.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace TTEntityFramework.Extensions
{
    /// <summary>
    /// Reads the table and column names an entity type is mapped to from the context's model.
    /// </summary>
    internal static class DbMappingHelper
    {
        public static MappingFragment GetFragment(DbContext context, Type entityType)
        {
            var metadata = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var objectItems = (ObjectItemCollection)metadata.GetItemCollection(DataSpace.OSpace);
            var oType = metadata.GetItems<EntityType>(DataSpace.OSpace)
                .Single(e => objectItems.GetClrType(e) == entityType);

            // The conceptual type of the same name, and the set holding it or its base type.
            var cType = metadata.GetItems<EntityType>(DataSpace.CSpace).Single(e => e.Name == oType.Name);
            // Single throws if the model has more than one container mapping, or if the type
            // belongs to no set or to several.
            var setMapping = metadata.GetItems<EntityContainerMapping>(DataSpace.CSSpace).Single()
                .EntitySetMappings
                .Single(s => IsOfSet(cType, s.EntitySet.ElementType));

            // The first mapping wins, in the order the mappings are kept: one that names the type
            // exactly, lists it as an is-of type, or names no type at all.
            var typeMapping = setMapping.EntityTypeMappings
                .First(m => m.EntityType == cType || m.IsOfEntityTypes.Contains(cType) || (m.EntityType == null && m.IsOfEntityTypes.Count == 0));
            return typeMapping.Fragments.First();
        }

        private static bool IsOfSet(EntityType type, EntityTypeBase setType)
        {
            for (EdmType t = type; t != null; t = t.BaseType)
            {
                if (t == setType)
                    return true;
            }
            return false;
        }

        public static string GetTableName(DbContext context, Type entityType)
        {
            var table = GetFragment(context, entityType).StoreEntitySet;
            return (string)table.MetadataProperties["Table"].Value ?? table.Name;
        }

        public static string GetColumnName(DbContext context, Type entityType, string propertyName)
        {
            var fragment = GetFragment(context, entityType);
            return fragment.PropertyMappings
                .OfType<ScalarPropertyMapping>()
                .Single(m => m.Property.Name == propertyName)
                .Column.Name;
        }
    }
}
