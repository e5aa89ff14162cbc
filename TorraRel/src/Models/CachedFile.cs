/*
 * Maps one imported source file to table tt_cached_file, with its path, SHA1 text, completion
 * flag, UTC import time and the entries read from it; the constructor guarantees SHA1 and
 * ImportedEntries start non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorraRel.Models
{
    [System.ComponentModel.DataAnnotations.Schema.Table("tt_cached_file")]
    public class CachedFile
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Indexed and length-bounded for quick lookup of a file by its hash text.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Index("idx_quick_lookup", IsUnique = false)]
        [System.ComponentModel.DataAnnotations.MaxLength(128)]
        public string SHA1 { get; set; }
        public bool IsCompleted { get; set; }

        public DateTime ImportTimeUTC { get; set; }
        public string Secret { get; set; }
        public HashSet<CachedEntry> ImportedEntries { get; set; }

        public CachedFile()
        {
            this.SHA1 = string.Empty;
            // An empty set rather than null, so entries can be added to a new file straight away.
            this.ImportedEntries = new HashSet<CachedEntry>();
        }
    }
}
