/*
 * Describes a contact's card image for the web layer, either copied from a stored WCImageField or
 * created new for a given image type with a fresh sequential guid and current UTC times.
 */
using System;
using System.Web;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCUtilSDK.Helpers;

namespace WorldCardCloud.ViewModels
{
    public class ContactImageField
    {
        public Guid Guid { get; set; }

        public int ImageType { get; set; }


        public DateTime CreateTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public int RecognizeLanguage { get; set; }

        public string RowVersion { get; set; }

        public bool IsWritable { get; set; }


        public ContactImageField()
        {
        }

        /// <summary>
        /// Copies the stored image's identity, type, recognition language, times and RowVersion;
        /// IsWritable starts false in both constructors.
        /// </summary>
        public ContactImageField(WCImageField image)
        {
            this.Guid = image.Guid;
            this.ImageType = (int)image.ImageType;
            this.RecognizeLanguage = image.RecognizeLanguage;
            this.CreateTimeUTC = image.CreatedTimeUTC;
            this.ModifiedTimeUTC = image.ModifiedTimeUTC;
            this.RowVersion = image.RowVersion;
            this.IsWritable = false;
        }

        /// <summary>
        /// RecognizeLanguage stays 0 and RowVersion null in this form.
        /// </summary>
        public ContactImageField(WCDatabase.Common.WCCContactImageType imageType)
        {
            this.Guid = SequentialGuid.NewGuid();
            this.ImageType = (int)imageType;
            this.CreateTimeUTC = DateTime.UtcNow;
            this.ModifiedTimeUTC = DateTime.UtcNow;
            this.IsWritable = false;
        }
    }
}
