using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// Search texts of a contact, one per kind of field, that keyword and condition searches
    /// match with Contains. Shares its key with the contact.
    /// </summary>
    [Table("WCCContactAidQuery")]
    public class ContactAidQuery
    {
        [Key]
        public Guid Guid { get; set; }
        public virtual Contact Contact { get; set; }

        public string Name { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public string Address { get; set; }
        public string InstantMessage { get; set; }
        public string CustomField { get; set; }
        public string Note { get; set; }
        public string Creator { get; set; }

        /// <summary>
        /// Texts of the contact's events; rebuilt apart from the rest (ResetEventToEmpty).
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        /// Clears the field texts; the creator and the event text stay.
        /// </summary>
        public void ResetToEmpty()
        {
            Name = Company = Phone = Email = Url = Address = string.Empty;
            InstantMessage = CustomField = Note = string.Empty;
        }

        public void ResetEventToEmpty()
        {
            Event = string.Empty;
        }
    }
}
