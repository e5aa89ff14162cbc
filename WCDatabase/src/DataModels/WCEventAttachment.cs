using System;
using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    public class WCEventAttachment
    {
        public Guid Guid { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }

        /// <summary>
        /// The stored file, or the uploaded file while the edit session is open.
        /// </summary>
        public string AttachedFilePath { get; set; }
        public string OriginFilename { get; set; }

        public WCEventAttachment(ContactEventAttachment attachment)
        {
            Guid = attachment.Guid;
            IsDeleted = attachment.IsDelete;
            ModifiedTimeUTC = attachment.ModifiedTimeUTC;
            AttachedFilePath = attachment.RelativePath;
            OriginFilename = attachment.OriginFilename;
        }

        /// <summary>
        /// An attachment added in an edit session and not stored yet.
        /// </summary>
        public WCEventAttachment(EvActPara_AddAttachment para)
        {
            Guid = para.EventAttachmentGuid;
            ModifiedTimeUTC = DateTime.UtcNow;
            AttachedFilePath = para.UploadedFilePath;
            OriginFilename = para.OriginFilename;
        }
    }
}
