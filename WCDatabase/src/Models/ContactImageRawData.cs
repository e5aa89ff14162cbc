using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WCDatabase.Common;

namespace WCDatabase.Models
{
    /// <summary>
    /// The bytes of one size of a contact image. The image and the size form the key, so each
    /// image holds one row per size.
    /// </summary>
    [Table("WCCContactImageRawData")]
    public class ContactImageRawData
    {
        [Key, Column(Order = 0)]
        [ForeignKey("ContactImage")]
        public Guid ContactImageGuid { get; set; }
        public virtual ContactImage ContactImage { get; set; }

        [Key, Column(Order = 1)]
        public WCCContactImageSubType SubType { get; set; }

        [Required]
        public byte[] RawData { get; set; }
    }
}
