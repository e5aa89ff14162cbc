using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using GalreRix;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// A folder of contacts. The folders form one tree stored as nested sets: a node's
    /// descendants have db_tree_left and db_tree_right between its own, and db_tree_depth is its
    /// level (root 0). CategoryRepository keeps these columns, also through raw SQL that names
    /// them, so the property names are the column names.
    /// </summary>
    [Table("WCCContactCategory")]
    public class ContactCategory
    {
        [Key]
        public Guid Guid { get; set; }

        [MaxLength(WCStringLength.Normal)]
        public string CategoryName { get; set; }

        [Index]
        public int db_tree_left { get; set; }

        [Index]
        public int db_tree_right { get; set; }

        public int db_tree_depth { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public DateTime UploadTimeUTC { get; set; }

        /// <summary>
        /// Last time a contact of the folder changed.
        /// </summary>
        public DateTime ContactModifiedTimeUTC { get; set; }

        public string Description { get; set; }

        [MaxLength(WCStringLength.SHA1)]
        public string MD5 { get; set; }

        [Timestamp]
        public byte[] db_row_version { get; set; }

        /// <summary>
        /// db_row_version as text, what callers compare for optimistic locking.
        /// </summary>
        [NotMapped]
        public string RowVersion
        {
            get { return db_row_version == null ? string.Empty : Convert.ToBase64String(db_row_version); }
            set { db_row_version = RowVersionBytes(value); }
        }

        [NotMapped]
        public bool IsLeaf
        {
            get { return db_tree_right - db_tree_left == 1; }
        }

        public virtual ICollection<ContactCategoryMap> ContactSet { get; set; }

        public ContactCategory()
            : this(null)
        {
        }

        public ContactCategory(string name)
            : this(name, SequentialGuid.NewGuid())
        {
        }

        public ContactCategory(string name, Guid guid)
        {
            Guid = guid;
            CategoryName = name;
            var now = DateTime.UtcNow;
            CreatedTimeUTC = now;
            ModifiedTimeUTC = now;
            UploadTimeUTC = now;
            ContactModifiedTimeUTC = now;
            ContactSet = new HashSet<ContactCategoryMap>();
        }

        /// <summary>
        /// The bytes of a RowVersion text; a text that is not one gives null.
        /// </summary>
        internal static byte[] RowVersionBytes(string rowVersion)
        {
            try
            {
                return string.IsNullOrEmpty(rowVersion) ? null : Convert.FromBase64String(rowVersion);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// MD5 of the folder's name and description, so clients can tell that a folder they hold
        /// was renamed or described anew.
        /// </summary>
        public void ComputeMD5()
        {
            MD5 = HashMaker.MD5(string.Format("{0}\n{1}", CategoryName, Description));
        }
    }

    public class DbConfContactCategory : EntityTypeConfiguration<ContactCategory>
    {
        public DbConfContactCategory()
        {
            this.HasMany(c => c.ContactSet).WithRequired(m => m.Category).HasForeignKey(m => m.CategoryGuid);
        }
    }
}
