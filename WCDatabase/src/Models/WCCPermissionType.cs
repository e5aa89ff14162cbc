using System;

namespace WCDatabase.Models
{
    /// <summary>系統中的權限值。
    /// </summary>
    [Flags]
    public enum WCCPermissionType : long
    {
        /// <summary>無任何權限。
        /// </summary>
        None = 0,

        //Contact and image.
        CardRead = 1 << 8, //also for match category
        /// <summary>
        /// Covers bits 8 to 12, which is 0x1F00. It includes CardRead, so any HasFlag(CardRead)
        /// test passes for it.
        /// </summary>
        CardWrite = (CardRead | CardCreate | CardModify | CardDelete | CardMove), //for CardModify
        CardCreate = 1 << 9,
        CardModify = 1 << 10,
        CardDelete = 1 << 11,
        CardMove = 1 << 12,
        /// <summary>
        /// Bits 8 to 13, which is 0x3F00. This is CardWrite plus bit 13.
        /// </summary>
        CategoryManage = (1 << 8) |
            (1 << 9) |
            (1 << 10) |
            (1 << 11) |
            (1 << 12) |
            (1 << 13), //6bit used

        //Others for account, account group, permission and others...
        PermissionAssigner = 1 << 14,

        // ALL is equal to C#, long 是8位元，long.Max = 9223372036854775807 = 0x7FFF_FFFF_FFFF_FFFF
        // But 我們用64位，因為要與SQLServer相容，用 32 位(還是要有負號 int = -2147483648 到 2147483647) 
        All = 0xFFFFFFFF,

        // Names the web API (027) uses for the flags above.
        Category_read = CardRead,
        Contact_create = CardCreate,
        READ_WRITE = CardWrite,
        ContactAll = CardWrite,
        WRITE_READ_CREATE_UPADTE_DELET = CardWrite,
        CREATE_CHILD = CategoryManage,

        // Names the web site (018) uses for the values above.
        NONE = None,
        ALL_DENY = None,
        READ = CardRead,
        CATE_FAVORITE_CATEGORY = CardRead,
        Add = CardCreate,
        EDIT = CardModify,
        AccessAll = CardModify,
        DELETE_CARD = CardDelete,
        CONT_DELETE = CardDelete,
        Modify = CardMove,
        CATE_READ_WRITE = CardWrite,
        CATE_CARD_WRITE_ALL = CardWrite,
        ADMIN = CategoryManage,
        CATE_CARD_MNG_ALL = CategoryManage,
    }
}
