using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// An event (interaction note) of a contact: a text with images and attachments, whose files
    /// lie in the event store (ContactRepository.EventStorePath). Deleting an event deletes its
    /// image and attachment rows.
    /// </summary>
    [Table("WCCContactEvent")]
    public class ContactEvent
    {
        [Key]
        public Guid Guid { get; set; }

        [Index]
        public Guid ContactGuid { get; set; }
        public virtual Contact Contact { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public bool IsDelete { get; set; }

        public string LongText { get; set; }

        public virtual ICollection<ContactEventImage> ImageSet { get; set; }

        public virtual ICollection<ContactEventAttachment> AttachmentSet { get; set; }

        public ContactEvent()
            : this(null)
        {
        }

        /// <summary>
        /// A null guid gives a new sequential one.
        /// </summary>
        public ContactEvent(Guid? guid)
        {
            Guid = guid ?? SequentialGuid.NewGuid();
            CreatedTimeUTC = ModifiedTimeUTC = DateTime.UtcNow;
            ImageSet = new HashSet<ContactEventImage>();
            AttachmentSet = new HashSet<ContactEventAttachment>();
        }
    }

    /// <summary>
    /// An image of an event: RelativePath is the stored file, RawData its thumbnail.
    /// </summary>
    [Table("WCCContactEventImage")]
    public class ContactEventImage
    {
        [Key]
        public Guid Guid { get; set; }

        [ForeignKey("ContactEvent")]
        [Index]
        public Guid ContactEventGuid { get; set; }
        public virtual ContactEvent ContactEvent { get; set; }

        public string RelativePath { get; set; }

        public string OriginFilename { get; set; }

        public byte[] RawData { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public bool IsDelete { get; set; }

        public ContactEventImage()
            : this(null)
        {
        }

        public ContactEventImage(Guid? guid)
        {
            Guid = guid ?? SequentialGuid.NewGuid();
            CreatedTimeUTC = ModifiedTimeUTC = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// An attached file of an event: RelativePath is the stored file.
    /// </summary>
    [Table("WCCContactEventAttachment")]
    public class ContactEventAttachment
    {
        [Key]
        public Guid Guid { get; set; }

        [ForeignKey("ContactEvent")]
        [Index]
        public Guid ContactEventGuid { get; set; }
        public virtual ContactEvent ContactEvent { get; set; }

        public string RelativePath { get; set; }

        public string OriginFilename { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public bool IsDelete { get; set; }

        public ContactEventAttachment()
            : this(null)
        {
        }

        public ContactEventAttachment(Guid? guid)
        {
            Guid = guid ?? SequentialGuid.NewGuid();
            CreatedTimeUTC = ModifiedTimeUTC = DateTime.UtcNow;
        }
    }
}
