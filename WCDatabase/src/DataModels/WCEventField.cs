/*
 * Carries a contact event together with its images and attachments. The second constructor copies
 * a ContactEvent row and wraps each image and attachment row in a WCEventImage or
 * WCEventAttachment. Unlike the contact fields, it has no base class and is not turned into
 * ContactField rows here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A contact event (meeting note) with its images and attachments.
    /// </summary>
    public class WCEventField
    {
        public Guid Guid { get; set; }
        public DateTime CreatedTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        public string TextContent { get; set; }
        public bool IsDeleted { get; set; }

        public List<WCEventImage> Images { get; set; }
        public List<WCEventAttachment> Attachments { get; set; }

        public WCEventField()
        {
            // Both times start as the same instant, and the lists start empty so callers can add
            // to them without null checks.
            CreatedTimeUTC = ModifiedTimeUTC = DateTime.UtcNow;
            Images = new List<WCEventImage>();
            Attachments = new List<WCEventAttachment>();
        }

        /// <summary>
        /// Deleted images and attachments are left out unless includeDeleted is set.
        /// </summary>
        public WCEventField(ContactEvent ev, bool includeDeleted) : this()
        {
            // The chained this() has already set the times and lists; the times are now
            // overwritten from the row.
            Guid = ev.Guid;
            CreatedTimeUTC = ev.CreatedTimeUTC;
            ModifiedTimeUTC = ev.ModifiedTimeUTC;
            TextContent = ev.LongText;
            IsDeleted = ev.IsDelete;

            // A null ImageSet or AttachmentSet leaves the list empty instead of throwing.
            if (ev.ImageSet != null)
            {
                // With includeDeleted false, only rows whose IsDelete is false are kept. With
                // true, all rows are kept, each with its IsDeleted flag copied.
                Images.AddRange(ev.ImageSet.Where(img => includeDeleted || !img.IsDelete).Select(img => new WCEventImage(img)));
            }
            if (ev.AttachmentSet != null)
            {
                Attachments.AddRange(ev.AttachmentSet.Where(att => includeDeleted || !att.IsDelete).Select(att => new WCEventAttachment(att)));
            }
        }
    }
}
