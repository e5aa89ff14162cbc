using System.Linq;

namespace WCDatabase.Models
{
    /// <summary>系統Log檔的歷史記錄。
    /// </summary>
    public enum WCCSysLogTargetType
    {
        /// <summary>
        /// Each group starts on a power of two: 4 for accounts, 16 for sync, 32 for contacts.
        /// </summary>
        Undefined = 0, //special case. Usefull when data from client side is not correct.

        /// <summary>* Account related * 3</summary>
        Account = 4,
        AccountGroup = 5,
        GroupPermission = 8,
        AccountPermission = 9,
        SpecialPermission = 10,

        /// <summary>* Sync related * 2</summary>
        SyncDevice = 16,
        SyncEntry = 17,

        /// <summary>* Contact related * 6</summary>
        ContactCategory = 32,
        UsualCategory = 33,
        FavoriteCategory = 34,
        FavoriteContact = 35,
        Contact = 36,
        ContactImage = 37,
    }
}
