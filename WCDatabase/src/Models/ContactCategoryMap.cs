using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// Places a contact in its folder; a contact is in one folder only.
    /// </summary>
    [Table("WCCContactCategoryMap")]
    public class ContactCategoryMap
    {
        [Key]
        public long Id { get; set; }

        [Index("idx_category_contact", IsUnique = true, Order = 0)]
        public Guid CategoryGuid { get; set; }
        public virtual ContactCategory Category { get; set; }

        [Index("idx_contact_unique_constraint", IsUnique = true)]
        [Index("idx_category_contact", IsUnique = true, Order = 1)]
        public Guid ContactGuid { get; set; }
        public virtual Contact Contact { get; set; }
    }
}
