/*
 * Maps one cached record per imported item to table tt_cached_records, linked to its CachedFile
 * through FileId.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace TorraRel.Models
{
    /// <summary>
    /// Cached record from last execute of file import
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("tt_cached_records")]
    public class CachedEntry
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }
        /// <summary>
        /// UniqueToken and TypeCode share the non-unique index idx_tokens, making it a two-column
        /// index for lookups by both.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Index("idx_tokens", IsUnique = false)]
        [System.ComponentModel.DataAnnotations.MaxLength(128)]
        public string UniqueToken { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Index("idx_tokens", IsUnique = false)]
        public int TypeCode { get; set; }
        public int Status { get; set; }
        public long FileId { get; set; }
        /// <summary>
        /// FileId is the stored key; File is the navigation, declared virtual so Entity Framework
        /// can lazy-load it.
        /// </summary>
        [ForeignKey("FileId")]
        public virtual CachedFile File { get; set; }
    }
}
