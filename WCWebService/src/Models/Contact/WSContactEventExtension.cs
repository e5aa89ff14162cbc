/*
 * Converts database contact event records, with their attachments and images, into web-service
 * models. ToWSContactEvent copies the event's own fields, then passes each item of AttachmentSet
 * and ImageSet through the per-item converters and stores the results as arrays, in the order the
 * sets enumerate. An image is built in two steps: ToWSContactEventImage first builds the info
 * model, turns it into an image with CopyToImage, and then adds the thumbnail bytes. In every
 * mapping the database IsDelete becomes IsDeleted and RelativePath becomes FilePath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCWebService.Models.Base;

namespace WCWebService.Models.Contact
{
    internal static class WSContactEventExtension
    {
        public static WSContactEventImageInfo ToWSContactEventImageInfo(this WCDatabase.Models.ContactEventImage src)
        {
            return new WSContactEventImageInfo
            {
                Guid = new WSGuid(src.Guid),
                IsDeleted = src.IsDelete,
                ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC),
                FilePath = src.RelativePath,
            };
        }


        public static WSContactEventImage ToWSContactEventImage(this WCDatabase.Models.ContactEventImage src)
        {
            // The shared fields (Guid, IsDeleted, ModifiedTimeUTC, FilePath) come from the info
            // converter, so both image shapes map those fields the same way.
            var dest = src.ToWSContactEventImageInfo();
            var tmp = dest.CopyToImage();
            // ThumbnailRawData is set on the object that CopyToImage returns, after the copy,
            // taking its bytes from the record's RawData.
            tmp.ThumbnailRawData = src.RawData;
            return tmp;
        }


        public static WSContactEventAttachment ToWSContactEventAttachment(this WCDatabase.Models.ContactEventAttachment src)
        {
            return new WSContactEventAttachment
            {
                Guid = new WSGuid(src.Guid),
                IsDeleted = src.IsDelete,
                ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC),
                FilePath = src.RelativePath,
                OriginFilename = src.OriginFilename,
            };
        }


        public static WSContactEvent ToWSContactEvent(this WCDatabase.Models.ContactEvent src)
        {
            var dest = new WSContactEvent();
            dest.Guid = new WSGuid(src.Guid);
            dest.ContactGuid = new WSGuid(src.ContactGuid);
            dest.IsDeleted = src.IsDelete;
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.ContentText = src.LongText;

            var atts = new List<WSContactEventAttachment>();
            foreach (var attachment in src.AttachmentSet)
            {
                var att = attachment.ToWSContactEventAttachment();
                atts.Add(att);
            }
            // The lists are always turned into arrays, so an event with no attachments or images
            // gets empty arrays, not null.
            dest.Attachments = atts.ToArray();
            var images = new List<WSContactEventImage>();
            foreach (var image in src.ImageSet)
            {
                var img = image.ToWSContactEventImage();
                images.Add(img);
            }

            dest.Images = images.ToArray();
            return dest;
        }



    }
}
