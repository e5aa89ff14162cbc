/*
 * Entity Framework model of the session store. tt_session has one row per session id, with its
 * creation and expiry times. tt_session_value has one row per session id and key, holding the
 * value's JSON, and refers to its session through SessionId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;

namespace TTCustomSessionStore.Models
{
    /// <summary>
    /// The session database, named by the connection string "TTSessionDbContext".
    /// </summary>
    public class TTSessionDbContext : DbContext
    {
        public DbSet<TTSessionRecord> SessionSet { get; set; }

        public DbSet<TTSessionValue> SessionValueSet { get; set; }

        public TTSessionDbContext() : base("TTSessionDbContext")
        {
        }

        /// <summary>
        /// With the default of true, disposing the context also disposes the connection passed in.
        /// </summary>
        public TTSessionDbContext(DbConnection dbConn, bool contextOwnsConnection = true)
            : base(dbConn, contextOwnsConnection)
        {
        }
    }

    [Table("tt_session")]
    public class TTSessionRecord
    {
        /// <summary>
        /// A Guid in "N" form, as GenerateApiKey makes, is 32 characters, within the 64 allowed.
        /// </summary>
        [Key]
        [MaxLength(64)]
        public string SessionId { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        /// <summary>
        /// Serves the expiry filter of ClearOldSession; CreateCustomIndexes can add it to databases
        /// built without it.
        /// </summary>
        [Index]
        public DateTime ExpireDateTimeUTC { get; set; }

        public virtual ICollection<TTSessionValue> Values { get; set; }
    }

    [Table("tt_session_value")]
    public class TTSessionValue
    {
        /// <summary>
        /// Column order makes the composite key (SessionId, Key), the order Find(SessionId, key)
        /// passes them.
        /// </summary>
        [Key, Column(Order = 0)]
        [MaxLength(64)]
        public string SessionId { get; set; }

        [Key, Column(Order = 1)]
        [MaxLength(256)]
        public string Key { get; set; }

        /// <summary>The value as JSON.</summary>
        public string Value { get; set; }

        [ForeignKey("SessionId")]
        public virtual TTSessionRecord Session { get; set; }
    }
}
