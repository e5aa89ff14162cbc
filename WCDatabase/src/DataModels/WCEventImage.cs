using System;
using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    public class WCEventImage
    {
        public Guid Guid { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }

        /// <summary>
        /// The stored file, or the uploaded file while the edit session is open.
        /// </summary>
        public string ImageFilePath { get; set; }
        public string OriginFilename { get; set; }

        /// <summary>
        /// The thumbnail.
        /// </summary>
        public byte[] RawData { get; set; }

        public WCEventImage(ContactEventImage image)
        {
            Guid = image.Guid;
            IsDeleted = image.IsDelete;
            ModifiedTimeUTC = image.ModifiedTimeUTC;
            ImageFilePath = image.RelativePath;
            OriginFilename = image.OriginFilename;
            RawData = image.RawData;
        }

        /// <summary>
        /// An image added in an edit session and not stored yet.
        /// </summary>
        public WCEventImage(EvActPara_AddImage para)
        {
            Guid = para.EventImageGuid;
            ModifiedTimeUTC = DateTime.UtcNow;
            ImageFilePath = para.UploadedFilePath;
            OriginFilename = para.OriginFilename;
            RawData = para.ThumbImageRawData;
        }
    }
}
