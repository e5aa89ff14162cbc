/*
 * Records an event for a contact in a category, stored in events_contacts_in_category; the
 * constructor defaults each new row to the current UTC time and the MoveOutFromCategory type.
 */
using System;
using WCDatabase.Models;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace WCDatabase.Models
{
    [Table("events_contacts_in_category")]
    public class EventCategoryContacts
    {
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// CategoryGuid and ContactGuid form one unique index, so a contact can have only one event
        /// row per category, and a second row for the same pair is rejected.
        /// </summary>
        [Index("idx_category_contact_unique", Order = 0, IsUnique = true)]
        [ForeignKey("Category")]
        public Guid CategoryGuid { get; set; }
        public virtual ContactCategory Category { get; set; }

        [ForeignKey("Contact")]
        [Index("idx_category_contact_unique", Order = 1, IsUnique = true)]
        public Guid ContactGuid { get; set; }
        public virtual Contact Contact { get; set; }

        public DateTime EventTimeUTC { get; set; }
        public EventCategoryType EventType { get; set; }

        public EventCategoryContacts()
        {
            EventTimeUTC = DateTime.UtcNow;
            EventType = EventCategoryType.MoveOutFromCategory;
        }
    }
}
