using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WCDatabase.Common;

namespace WCDatabase.Models
{
    /// <summary>
    /// One field of a contact (a name, a phone, an address...). The meaning of the value columns
    /// depends on FieldType: the DataModels field classes (WC*Field) read and write them.
    /// value1..value10 hold short texts, value13 a long text, value14..value18 numbers and
    /// DateValue a date.
    /// </summary>
    [Table("WCCContactField")]
    public class ContactField
    {
        [Key]
        public long Id { get; set; }

        [ForeignKey("Contact")]
        [Index("idx_contact", Order = 0)]
        public Guid ContactGuid { get; set; }
        public virtual Contact Contact { get; set; }

        [Index("idx_contact", Order = 1)]
        public WCCContactFieldType FieldType { get; set; }

        /// <summary>
        /// Position of the field among the fields of the same type.
        /// </summary>
        public int Order { get; set; }

        [MaxLength(WCStringLength.Normal)]
        public string Label { get; set; }

        public DateTime? DateValue { get; set; }

        [MaxLength(WCStringLength.ContactTextField)]
        public string value1 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value2 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value3 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value4 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value5 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value6 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value7 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value8 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value9 { get; set; }
        [MaxLength(WCStringLength.ContactTextField)]
        public string value10 { get; set; }

        public string value13 { get; set; }

        public int value14 { get; set; }
        public int value15 { get; set; }
        public int value16 { get; set; }
        public int value17 { get; set; }
        public int value18 { get; set; }
    }
}
