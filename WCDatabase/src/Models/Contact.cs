/*
 * Represents a contact card and keeps its child rows in step: the constructor creates empty child
 * collections, CopyTo duplicates a contact into another one with freshly keyed child rows, and the
 * SaveImage overloads turn an Image, a stream or raw bytes into a new ContactImage that replaces
 * the live image of the same type. Replaced images are only flagged with IsDelete and a new
 * modified time, so their rows stay in ImageSet. DbConfContact maps the relations, so deleting a
 * contact row deletes its dependent rows but not its owner account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WCDatabase.Common;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// A contact (card). Its fields, images and events hang off it; ContactMetadata (display
    /// texts) and ContactQueryAid (search texts) are rebuilt by ContactRepository from the fields.
    /// A deleted contact stays with IsDelete set until it is purged.
    /// </summary>
    [Table("WCCContact")]
    public class Contact : IWCCEntry
    {
        [Key]
        public Guid Guid { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime UploadTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public bool IsDelete { get; set; }

        [Index]
        public Guid? OwnerGuid { get; set; }
        public virtual Account Owner { get; set; }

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
            // A contact that has never been saved has no row version, so this returns an empty
            // string rather than null.
            get { return db_row_version == null ? string.Empty : Convert.ToBase64String(db_row_version); }
            // RowVersionBytes turns an empty or non-Base64 text into null, so such a value clears
            // the version instead of throwing.
            set { db_row_version = ContactCategory.RowVersionBytes(value); }
        }

        public virtual ICollection<ContactField> FieldSet { get; set; }
        public virtual ICollection<ContactImage> ImageSet { get; set; }
        public virtual ICollection<ContactEvent> EventSet { get; set; }
        public virtual ICollection<ContactCategoryMap> CategorySet { get; set; }
        public virtual ICollection<ContactIndexing> ContactIndexingSet { get; set; }

        public virtual ContactAid ContactMetadata { get; set; }
        public virtual ContactAidQuery ContactQueryAid { get; set; }

        public Contact()
        {
            Guid = SequentialGuid.NewGuid();
            // Taking one reading means a new contact starts with equal created, upload and
            // modified times.
            var now = DateTime.UtcNow;
            CreatedTimeUTC = now;
            UploadTimeUTC = now;
            ModifiedTimeUTC = now;
            // The collections start empty so that CopyTo and SaveImage can add to them without a
            // null check.
            FieldSet = new HashSet<ContactField>();
            ImageSet = new HashSet<ContactImage>();
            EventSet = new HashSet<ContactEvent>();
            CategorySet = new HashSet<ContactCategoryMap>();
            ContactIndexingSet = new HashSet<ContactIndexing>();
        }

        public string GetSHA1()
        {
            return SHA1 ?? string.Empty;
        }

        /// <summary>
        /// Copies times, owner, SHA1, the fields, the display and search texts and the live images
        /// (with their data) into dest, as new rows of dest. The guid is copied only when copyGuid is set.
        /// </summary>
        public void CopyTo(Contact dest, bool copyGuid)
        {
            // Without copyGuid, dest keeps its own guid, and every copied child below is keyed to
            // dest.Guid, not to this contact.
            if (copyGuid)
            {
                dest.Guid = Guid;
            }
            dest.CreatedTimeUTC = CreatedTimeUTC;
            dest.UploadTimeUTC = UploadTimeUTC;
            dest.ModifiedTimeUTC = ModifiedTimeUTC;
            dest.IsDelete = IsDelete;
            dest.OwnerGuid = OwnerGuid;
            dest.SHA1 = SHA1;

            foreach (var field in FieldSet)
            {
                // CopyScalars also copies ContactGuid and Id from the source field, so both are
                // overwritten next: Id 0 is the unsaved key value, so the field becomes a new row
                // of dest.
                var copy = CopyScalars(field);
                copy.Id = 0;
                copy.ContactGuid = dest.Guid;
                dest.FieldSet.Add(copy);
            }

            if (ContactMetadata != null)
            {
                // ContactAid shares its key with its contact, so the copy must take dest.Guid as
                // its own Guid.
                dest.ContactMetadata = CopyScalars(ContactMetadata);
                dest.ContactMetadata.Guid = dest.Guid;
            }
            if (ContactQueryAid != null)
            {
                dest.ContactQueryAid = CopyScalars(ContactQueryAid);
                dest.ContactQueryAid.Guid = dest.Guid;
            }

            // Deleted images are skipped. Each copy gets a new guid and current times from the
            // ContactImage constructor, and its IsDelete stays false.
            foreach (var img in ImageSet.Where(i => !i.IsDelete))
            {
                var copy = new ContactImage
                {
                    ContactGuid = dest.Guid,
                    ImageType = img.ImageType,
                    RecognizeLanguage = img.RecognizeLanguage,
                    SHA1 = img.SHA1,
                };
                foreach (var raw in img.ImageRawDataSet)
                {
                    copy.ImageRawDataSet.Add(new ContactImageRawData { ContactImageGuid = copy.Guid, SubType = raw.SubType, RawData = raw.RawData });
                }
                dest.ImageSet.Add(copy);
            }
        }

        /// <summary>
        /// A new object with the value and text properties of src (navigations are left out).
        /// </summary>
        private static T CopyScalars<T>(T src) where T : class, new()
        {
            var copy = new T();
            foreach (var prop in typeof(T).GetProperties())
            {
                // Only writable value-type and string properties are copied, so navigations and
                // collections are left out. Nullable and enum properties are value types, so for a
                // ContactField DateValue, FieldType and value14..value18 are copied along with the
                // texts.
                if (prop.CanWrite && (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string)))
                {
                    prop.SetValue(copy, prop.GetValue(src));
                }
            }
            return copy;
        }

        public ContactImage SaveImage(Image image, WCCContactImageType imageType)
        {
            // The image is encoded as JPEG first, so the stored original is always JPEG bytes.
            return SaveImage(ContactImage.ToJpeg(image), imageType);
        }

        public ContactImage SaveImage(Stream stream, WCCContactImageType imageType)
        {
            using (var ms = new MemoryStream())
            {
                // The copy starts at the stream's current position and reads to its end.
                stream.CopyTo(ms);
                return SaveImage(ms.ToArray(), imageType);
            }
        }

        /// <summary>
        /// Adds a new live image of the type; the other images of that type are marked deleted.
        /// </summary>
        private ContactImage SaveImage(byte[] data, WCCContactImageType imageType)
        {
            var img = new ContactImage
            {
                ContactGuid = Guid,
                ImageType = imageType,
            };
            // Building the thumbnail decodes the bytes, so data that is not a readable image
            // throws here, before the contact's image set is touched.
            img.SaveImage(data);
            // The new image is not in ImageSet yet, so this flags the older live images of the
            // type and leaves the new one as the only live image of that type.
            DeleteImage(imageType, img.Guid);
            ImageSet.Add(img);
            return img;
        }

        /// <summary>
        /// Marks every live image of the type deleted except keepImageGuid.
        /// </summary>
        public void DeleteImage(WCCContactImageType imageType, Guid keepImageGuid)
        {
            var now = DateTime.UtcNow;
            // Images are only flagged deleted here, so their rows and raw data stay in the
            // database.
            foreach (var img in ImageSet.Where(i => i.ImageType == imageType && !i.IsDelete && !i.Guid.Equals(keepImageGuid)))
            {
                img.IsDelete = true;
                img.ModifiedTimeUTC = now;
            }
        }
    }

    public class DbConfContact : EntityTypeConfiguration<Contact>
    {
        public DbConfContact()
        {
            // Removing an account keeps its contacts (AccountRepository clears OwnerGuid first).
            this.HasOptional(c => c.Owner).WithMany().HasForeignKey(c => c.OwnerGuid).WillCascadeOnDelete(false);
            // Deleting a contact row deletes its fields, images, events, folder placements and
            // indexing rows with it.
            this.HasMany(c => c.FieldSet).WithRequired(f => f.Contact).HasForeignKey(f => f.ContactGuid).WillCascadeOnDelete(true);
            this.HasMany(c => c.ImageSet).WithRequired(i => i.Contact).HasForeignKey(i => i.ContactGuid).WillCascadeOnDelete(true);
            this.HasMany(c => c.EventSet).WithRequired(e => e.Contact).HasForeignKey(e => e.ContactGuid).WillCascadeOnDelete(true);
            this.HasMany(c => c.CategorySet).WithRequired(m => m.Contact).HasForeignKey(m => m.ContactGuid).WillCascadeOnDelete(true);
            this.HasMany(c => c.ContactIndexingSet).WithRequired(i => i.Contact).HasForeignKey(i => i.ContactGuid).WillCascadeOnDelete(true);
            // The display and search aids are optional on the contact but need a contact; they
            // share its key and are deleted with it.
            this.HasOptional(c => c.ContactMetadata).WithRequired(a => a.Contact).WillCascadeOnDelete(true);
            this.HasOptional(c => c.ContactQueryAid).WithRequired(a => a.Contact).WillCascadeOnDelete(true);
        }
    }
}
