using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// Display texts of a contact (name forms, first company, phone, e-mail...) used by the
    /// listings. Shares its key with the contact; ContactRepository rebuilds it from the fields.
    /// </summary>
    [Table("WCCContactAid")]
    public class ContactAid
    {
        [Key]
        public Guid Guid { get; set; }
        public virtual Contact Contact { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }

        /// <summary>First name first.</summary>
        public string NameFL { get; set; }
        /// <summary>Last name first.</summary>
        public string NameLF { get; set; }
        /// <summary>The name as shown: NameLF for CJK names, else NameFL.</summary>
        public string Name { get; set; }
        public bool IsCJKName { get; set; }

        public string Company { get; set; }
        public string Department { get; set; }
        public string Job { get; set; }

        public string Phone { get; set; }
        public string CellPhone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Url { get; set; }

        public string Creator { get; set; }

        /// <summary>
        /// Clears every text but the creator, which is set once.
        /// </summary>
        public void ResetToEmpty()
        {
            FirstName = LastName = MiddleName = string.Empty;
            NameFL = NameLF = Name = string.Empty;
            IsCJKName = false;
            Company = Department = Job = string.Empty;
            Phone = CellPhone = Fax = Email = Address = Url = string.Empty;
        }
    }
}
