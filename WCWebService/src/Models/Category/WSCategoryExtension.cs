/*
 * Copies contact-category data rows into web-service category objects, either as a flat item or as
 * a recursive tree. Both public methods share Fill. Fill copies the fields, wraps the Guid and the
 * times in service types, and turns a null description or MD5 into an empty string. Last, it calls
 * the optional callback with the source Guid and the filled object.
 */
using System;
using WCDatabase.DataModels;
using WCWebService.Models.Base;

namespace WCWebService.Models.Category
{
    static class WSCategoryExtension
    {
        private static void Fill<T>(T dest, WCContactCategory src, Action<Guid, T> calcGuids)
            where T : WSCategory
        {
            if (src == null) return;
            if (dest == null) return;

            dest.Guid = new WSGuid(src.Guid);
            dest.Name = src.Name;
            dest.Permission = src.Permission.ToWSPermissionType();
            dest.RowVersion = src.RowVersion;
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.UploadTimeUTC = new WSDateTime(src.UploadTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.ContactModifiedTimeUTC = new WSDateTime(src.ContactModifiedTimeUTC);
            dest.CategoryDescription = src.Description ?? "";
            dest.MD5 = src.MD5 ?? "";
            if (calcGuids != null)
            {
                calcGuids(src.Guid, dest);
            }
        }

        public static void FillWith(this WSCategory dest, WCContactCategory src, Action<Guid, WSCategory> calcGuids)
        {
            if (src == null) return;
            if (dest == null) return;

            Fill(dest, src, calcGuids);
        }

        public static void FilledWith(this WSCategoryTreeNode dest, WCContactCategory src, Action<Guid, WSCategoryTreeNode> calcGuids)
        {
            if (src == null) return;
            // A null source is skipped, but a null destination throws.
            if (dest == null) throw new ArgumentNullException("dest should not be null.");

            // When the source has no ParentGuid, the node's ParentGuid keeps its default value.
            if (src.ParentGuid != null)
            {
                dest.ParentGuid = new WSGuid(src.ParentGuid.Value);
            }
            Fill(dest, src, calcGuids);
            dest.RelativePath = src.RelativePath;
            // Each child gets a new node that is appended before it is filled, so dest.Children
            // must already exist. The recursion goes as deep as the source tree.
            foreach (var child in src.Children)
            {
                var leaf = new WSCategoryTreeNode();
                dest.Children.Add(leaf);
                FilledWith(leaf, child, calcGuids);
            }
        }
    }
}
