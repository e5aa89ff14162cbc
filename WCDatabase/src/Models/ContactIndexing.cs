using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// Index keys of one name of a contact (first name, last name or company) in each scheme,
    /// for the index bars of the listings. One row per contact and index type.
    /// </summary>
    [Table("WCCContactIndexing")]
    public class ContactIndexing
    {
        [Key]
        public long Id { get; set; }

        [Index("idx_contact_type_unique", IsUnique = true, Order = 0)]
        public Guid ContactGuid { get; set; }
        public virtual Contact Contact { get; set; }

        [Index("idx_contact_type_unique", IsUnique = true, Order = 1)]
        public ContactIndexingType IndexType { get; set; }

        [MaxLength(WCStringLength.Index)]
        public string English { get; set; }
        [MaxLength(WCStringLength.Index)]
        public string Stroke { get; set; }
        [MaxLength(WCStringLength.Index)]
        public string Zhuyin { get; set; }
        [MaxLength(WCStringLength.Index)]
        public string Pinyin { get; set; }
        [MaxLength(WCStringLength.Index)]
        public string Japanese { get; set; }
        [MaxLength(WCStringLength.Index)]
        public string Korea { get; set; }

        /// <summary>
        /// The keys in the order English, Stroke, Zhuyin, Pinyin, Japanese, Korea, joined by ','.
        /// </summary>
        public string GetIndexString()
        {
            return string.Join(",", English, Stroke, Zhuyin, Pinyin, Japanese, Korea);
        }
    }
}
