using System;
using System.Collections.Generic;
using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A category as an account sees it, with its permission and its children (sorted by name).
    /// </summary>
    public class WCContactCategory : IComparable<WCContactCategory>
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid? ParentGuid { get; set; }
        public string RelativePath { get; set; }
        public WCCPermissionType Permission { get; set; }
        public List<WCContactCategory> Children { get; set; }

        public string MD5 { get; set; }
        public string RowVersion { get; set; }
        public DateTime CreatedTimeUTC { get; set; }
        public DateTime UploadTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        public DateTime ContactModifiedTimeUTC { get; set; }

        public WCContactCategory()
        {
            Children = new List<WCContactCategory>();
        }

        /// <summary>
        /// Copies the category's own values; calcPerm gives the account's permission on it.
        /// ParentGuid and RelativePath are left to the caller.
        /// </summary>
        public void FromContactCategory(ContactCategory category, Func<Guid, WCCPermissionType> calcPerm)
        {
            Guid = category.Guid;
            Name = category.CategoryName;
            Description = category.Description;
            MD5 = category.MD5;
            RowVersion = category.RowVersion;
            CreatedTimeUTC = category.CreatedTimeUTC;
            UploadTimeUTC = category.UploadTimeUTC;
            ModifiedTimeUTC = category.ModifiedTimeUTC;
            ContactModifiedTimeUTC = category.ContactModifiedTimeUTC;
            Permission = calcPerm == null ? WCCPermissionType.None : calcPerm(category.Guid);
        }

        /// <summary>
        /// Inserts item before the first entry whose name sorts after it, keeping the list sorted.
        /// </summary>
        public static void InsertSort(List<WCContactCategory> list, WCContactCategory item)
        {
            int index = 0;
            while (index < list.Count && list[index].CompareTo(item) <= 0)
            {
                index++;
            }
            list.Insert(index, item);
        }

        public int CompareTo(WCContactCategory other)
        {
            if (other == null)
                return 1;
            return string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
