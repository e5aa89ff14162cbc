/*
 * Describes one contact image by its Guid, owning contact, type, recognition language, times, row
 * version and SHA1, without the image data. One constructor makes a fresh entry; the other copies
 * a ContactImage row value by value.
 */
using System;
using WCDatabase.Common;
using WCDatabase.Models;
using WCUtilSDK.Helpers;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// What is known of a contact image without its pixels.
    /// </summary>
    public class WCImageField : IWCCEntry
    {
        public Guid Guid { get; set; }
        public Guid ContactGuid { get; set; }
        public WCCContactImageType ImageType { get; set; }
        public int RecognizeLanguage { get; set; }

        public DateTime CreatedTimeUTC { get; set; }
        public DateTime UploadTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        public string RowVersion { get; set; }
        public string SHA1 { get; set; }

        /// <summary>
        /// A new image of the given type: a new Guid, times now.
        /// </summary>
        public WCImageField(WCCContactImageType imageType)
        {
            // For a fresh image, ContactGuid stays Guid.Empty and RowVersion and SHA1 stay null,
            // so the caller has to set the owning contact.
            Guid = SequentialGuid.NewGuid();
            ImageType = imageType;
            // All three times start as the same instant.
            CreatedTimeUTC = UploadTimeUTC = ModifiedTimeUTC = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies every property of this class from the row.
        /// </summary>
        public WCImageField(ContactImage image)
        {
            Guid = image.Guid;
            ContactGuid = image.ContactGuid;
            ImageType = image.ImageType;
            RecognizeLanguage = image.RecognizeLanguage;
            CreatedTimeUTC = image.CreatedTimeUTC;
            UploadTimeUTC = image.UploadTimeUTC;
            ModifiedTimeUTC = image.ModifiedTimeUTC;
            RowVersion = image.RowVersion;
            SHA1 = image.SHA1;
        }
    }
}
