// Stand-in for SQL Server's "rowversion" store type: System.Data.SQLite.EF6's provider manifest with
// one more type, rowversion (8 bytes, binary), so that [Timestamp] byte[] properties map. Its
// values are kept by the triggers SQLiteMigrationSqlGenerator writes.
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace SQLiteEF
{
    public class SQLiteRowVersionManifest : DbXmlEnabledProviderManifest
    {
        public const string RowVersion = "rowversion";

        private const string RowVersionType =
            "<Type Name=\"rowversion\" PrimitiveTypeKind=\"Binary\"><FacetDescriptions>"
            + "<MaxLength DefaultValue=\"8\" Constant=\"true\" /><FixedLength DefaultValue=\"true\" Constant=\"true\" />"
            + "</FacetDescriptions></Type>";

        public DbProviderManifest Inner { get; private set; }

        public SQLiteRowVersionManifest(DbProviderManifest inner)
            : base(ManifestXml(inner))
        {
            Inner = inner;
        }

        /// <summary>The SQLite provider's own manifest text, with the rowversion type added.</summary>
        private static XmlReader ManifestXml(DbProviderManifest inner)
        {
            string text;
            using (var stream = inner.GetType().Assembly.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            int types = text.IndexOf("</Types>", StringComparison.Ordinal);
            return XmlReader.Create(new StringReader(text.Insert(types, RowVersionType)));
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            if (storeType.EdmType.Name == RowVersion)
            {
                return TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), true, 8);
            }
            return Inner.GetEdmType(storeType);
        }

        /// <summary>The provider's own choice, given in this manifest's instance of that type.</summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            TypeUsage store = Inner.GetStoreType(edmType);
            PrimitiveType type = GetStoreTypes().First(t => t.Name == store.EdmType.Name);
            return TypeUsage.Create(type, store.Facets);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            var method = Inner.GetType().GetMethod("GetDbInformation", BindingFlags.Instance | BindingFlags.NonPublic);
            return (XmlReader)method.Invoke(Inner, new object[] { informationType });
        }
    }
}
