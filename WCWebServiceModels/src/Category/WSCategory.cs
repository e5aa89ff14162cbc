/*
 * Defines the shapes that category requests and answers use. The category kind and operation enums
 * give several names to one value. Creation options are bit flags. A flat category record carries
 * its permission, timestamps, MD5 and related category guids. A tree node extends that record with
 * a parent, a relative path and child nodes.
 */
using System;
using System.Collections.Generic;

namespace WCWebService.Models.Category
{
    using WCWebService.Models.Base;

    /// <summary>
    /// Kind of category a request names. The names of each kind stand for one value.
    /// </summary>
    public enum WSCategoryTypeEnum
    {
        NONE = 0,
        CATE_TYPE_PUBLIC = 1,
        /// <summary>
        /// PUBLIC and PROD_CATEGORY are aliases of 1, so ToString on this value may give any of the
        /// three names; compare values, not names.
        /// </summary>
        PUBLIC = CATE_TYPE_PUBLIC,
        PROD_CATEGORY = CATE_TYPE_PUBLIC,
        CATE_TYPE_FAVORITE = 2,
        FAVORITE = CATE_TYPE_FAVORITE,
        CATE_TYPE_USUAL = 3,
        USUAL = CATE_TYPE_USUAL,
    }

    /// <summary>
    /// Category operations. The names of each operation stand for one value.
    /// </summary>
    public enum WSCategoryOperationType
    {
        /// <summary>
        /// Each pair of names has the same number, so CREATE and Create both parse to 0. INCLUDE
        /// and EXCLUDE have one name each.
        /// </summary>
        CREATE = 0,
        Create = CREATE,
        UPDATE = 1,
        Update = UPDATE,
        DELETE = 2,
        Delete = DELETE,
        CREATE_BY_MULTI_RELATIVE = 3,
        CreateByRelativePath = CREATE_BY_MULTI_RELATIVE,
        QUERY = 4,
        Query = QUERY,
        INCLUDE = 5,
        EXCLUDE = 6,
    }

    /// <summary>
    /// Flags: CREATE_FAVORITE | CREATE_USUAL is 3 and asks for both; NONE is 0 and asks for
    /// neither.
    /// </summary>
    [Flags]
    public enum WSCreateCategoryOptionEnum
    {
        NONE = 0,
        CREATE_FAVORITE = 1,
        CREATE_USUAL = 2,
    }

    public class WSCategory
    {
        public WSGuid Guid { get; set; }

        public string Name { get; set; }

        public string CategoryDescription { get; set; }

        public WSPermissionType Permission { get; set; }

        public string RowVersion { get; set; }

        public WSDateTime CreatedTimeUTC { get; set; }

        public WSDateTime UploadTimeUTC { get; set; }

        public WSDateTime ModifiedTimeUTC { get; set; }

        public WSDateTime ContactModifiedTimeUTC { get; set; }

        public string MD5 { get; set; }

        public WSGuid UsualCategoryGuid { get; set; }

        public WSGuid FavoriteCategoryGuid { get; set; }

        public bool IsContactExisted { get; set; }
    }

    public class WSCategoryTreeNode : WSCategory
    {
        public WSGuid ParentGuid { get; set; }

        public string RelativePath { get; set; }

        public List<WSCategoryTreeNode> Children { get; set; }

        public WSCategoryTreeNode()
        {
            // Children starts empty, so a leaf node has an empty list rather than null and can be
            // walked without a null check.
            Children = new List<WSCategoryTreeNode>();
        }
    }
}
