/*
 * Stores registration data in two Entity Framework tables through RegDbContext: RegDbData rows
 * under a unique Version and RegDbInfo rows under a unique Key, each holding a byte payload.
 * Values go into Bytes as Json.NET BSON, or, for RegDbData's secure pair, through AESHelper with a
 * static key and IV. A row must be read with the getter that matches the setter and type that
 * wrote it.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using WCRegModule.Migrations;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using WCRegModule.Helpers;

namespace WCRegModule.Model
{
    public sealed class RegDbContext : DbContext
    {
        public DbSet<RegDbData> RegDbDataSet { get; set; }

        public DbSet<RegDbInfo> RegDbInfoSet { get; set; }

        /// <summary>
        /// Runs once per application domain, before the first context is used, so the database is
        /// migrated to the latest Configuration migration on first use.
        /// </summary>
        static RegDbContext()
        {
            Database.SetInitializer<RegDbContext>(new MigrateDatabaseToLatestVersion<RegDbContext, Configuration>());
        }

        public RegDbContext() : base("WCCDbContext") { }

        /// <summary>
        /// When contextOwnsConnection is true, disposing the context also disposes dbConn.
        /// </summary>
        public RegDbContext(DbConnection dbConn, bool contextOwnsConnection = true)
            : base(dbConn, contextOwnsConnection)
        {
        }
    }

    [Table("rm_reg_data")]
    public class RegDbData
    {
        [Key]
        public long Id { get; set; }

        [MaxLength(128)]
        [Index(IsUnique = true)]
        public string Version { get; set; }

        public byte[] Bytes { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        internal void SetValue<T>(T val)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, val);
                    this.Bytes = ms.ToArray();
                }
            }
        }

        internal T GetValue<T>()
        {
            // Null or empty Bytes returns default(T), such as 0 for int or null for a class,
            // instead of failing to read.
            if (this.Bytes == null || !this.Bytes.Any()) return default(T);
            using (MemoryStream ms = new MemoryStream(this.Bytes))
            {
                using (BsonReader reader = new BsonReader(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    return serializer.Deserialize<T>(reader);
                }
            }
        }

        private static readonly byte[] AESKEY = new byte[32];
        private static readonly byte[] AESIV = new byte[16];

        /// <summary>
        /// AESKEY and AESIV are also used by GetSecureValue, so values written here can only be
        /// read back through that method.
        /// </summary>
        internal void SetSecureValue<T>(T val)
        {
            this.Bytes = AESHelper.EncodeTo<T>(val, AESKEY, AESIV);
        }

        internal T GetSecureValue<T>()
        {
            return AESHelper.DecodeFrom<T>(this.Bytes, AESKEY, AESIV);
        }

        public RegDbData()
        {
            // Both timestamps start equal. When EF loads an existing row, it overwrites them with
            // the stored values.
            this.CreatedTimeUTC = this.ModifiedTimeUTC = DateTime.UtcNow;
        }
    }

    [Table("rm_reg_info")]
    public class RegDbInfo
    {
        [Key]
        public long Id { get; set; }

        [Index(IsUnique = true)]
        [MaxLength(128)]
        public string Key { get; set; }

        public byte[] Bytes { get; set; }

        internal void SetValue<T>(T val)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    // BSON holds no bare value at its root, so the value is kept in a one-item array.
                    serializer.Serialize(writer, new[] { val });
                    this.Bytes = ms.ToArray();
                }
            }
        }

        internal T GetValue<T>()
        {
            if (this.Bytes == null || !this.Bytes.Any()) return default(T);
            using (MemoryStream ms = new MemoryStream(this.Bytes))
            {
                using (BsonReader reader = new BsonReader(ms))
                {
                    // SetValue wrapped the value in an array, so this flag is needed. Without it
                    // the reader treats the root as an object and the T[] read fails. For example,
                    // SetValue(42) stores [42], and GetValue<int>() returns element 0, which is
                    // 42.
                    reader.ReadRootValueAsArray = true;
                    JsonSerializer serializer = new JsonSerializer();
                    return serializer.Deserialize<T[]>(reader)[0];
                }
            }
        }
    }
}
