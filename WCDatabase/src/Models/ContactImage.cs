using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GalreRix;
using WCDatabase.Common;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// One image of a contact (ID photo, front or rear of the card). The data is kept in
    /// ImageRawDataSet: the original as uploaded and a thumbnail made from it.
    /// </summary>
    [Table("WCCContactImage")]
    public class ContactImage : IWCCEntry
    {
        /// <summary>
        /// Longest side, in pixels, of the thumbnail.
        /// </summary>
        internal const int ThumbnailSize = 320;

        [Key]
        public Guid Guid { get; set; }

        [Index]
        public Guid ContactGuid { get; set; }
        public virtual Contact Contact { get; set; }

        public WCCContactImageType ImageType { get; set; }

        public int RecognizeLanguage { get; set; }

        public bool IsDelete { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public DateTime UploadTimeUTC { get; set; }

        [MaxLength(WCStringLength.SHA1)]
        public string SHA1 { get; set; }

        [Timestamp]
        public byte[] db_row_version { get; set; }

        /// <summary>
        /// db_row_version as text, what callers compare for optimistic locking.
        /// </summary>
        [NotMapped]
        public string RowVersion
        {
            get { return db_row_version == null ? string.Empty : Convert.ToBase64String(db_row_version); }
            set { db_row_version = ContactCategory.RowVersionBytes(value); }
        }

        public virtual ICollection<ContactImageRawData> ImageRawDataSet { get; set; }

        public ContactImage()
        {
            Guid = SequentialGuid.NewGuid();
            var now = DateTime.UtcNow;
            CreatedTimeUTC = now;
            ModifiedTimeUTC = now;
            UploadTimeUTC = now;
            ImageRawDataSet = new HashSet<ContactImageRawData>();
        }

        /// <summary>
        /// The data of a sub type; a size that is not stored (Browse) gives the original.
        /// </summary>
        public byte[] LoadImageData(WCCContactImageSubType subType)
        {
            var raw = ImageRawDataSet.FirstOrDefault(r => r.SubType == subType)
                      ?? ImageRawDataSet.FirstOrDefault(r => r.SubType == WCCContactImageSubType.Original);
            return raw == null ? null : raw.RawData;
        }

        public Image LoadImage(WCCContactImageSubType subType)
        {
            var data = LoadImageData(subType);
            if (data == null)
            {
                return null;
            }
            using (var ms = new MemoryStream(data))
            using (var img = Image.FromStream(ms))
            {
                // Bitmap copies the pixels, so the stream can be closed.
                return new Bitmap(img);
            }
        }

        public void SaveImage(Image image)
        {
            SaveImage(ToJpeg(image));
        }

        /// <summary>
        /// Keeps the bytes as the original, makes the thumbnail from them and sets SHA1 and the
        /// modified time.
        /// </summary>
        public void SaveImage(byte[] data)
        {
            byte[] thumb;
            using (var ms = new MemoryStream(data))
            using (var img = Image.FromStream(ms))
            {
                thumb = MakeThumbnail(img);
            }
            SetRawData(WCCContactImageSubType.Original, data);
            SetRawData(WCCContactImageSubType.Thumbnail, thumb);
            SHA1 = SHA1Cipher.HashString(data);
            ModifiedTimeUTC = DateTime.UtcNow;
        }

        private void SetRawData(WCCContactImageSubType subType, byte[] data)
        {
            var raw = ImageRawDataSet.FirstOrDefault(r => r.SubType == subType);
            if (raw == null)
            {
                raw = new ContactImageRawData { ContactImageGuid = Guid, SubType = subType };
                ImageRawDataSet.Add(raw);
            }
            raw.RawData = data;
        }

        internal static byte[] ToJpeg(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);
                byte[] data = ms.ToArray();
                // libgdiplus writes the JFIF header without a density, which reads back as 0 dpi
                // (WebImage's resize then fails): the header is given 96 dpi.
                if (data.Length > 17 && data[6] == 'J' && data[13] == 0)
                {
                    data[13] = 1;
                    data[15] = 96;
                    data[17] = 96;
                }
                return data;
            }
        }

        internal static byte[] MakeThumbnail(Image image)
        {
            double scale = Math.Min(1.0, (double)ThumbnailSize / Math.Max(image.Width, image.Height));
            int w = Math.Max(1, (int)(image.Width * scale));
            int h = Math.Max(1, (int)(image.Height * scale));
            using (var bmp = new Bitmap(w, h))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, w, h);
                }
                return ToJpeg(bmp);
            }
        }
    }
}
