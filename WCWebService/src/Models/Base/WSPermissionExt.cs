/*
 * Translates permission flag sets between the web-service enum and the database enum using a
 * single pairing table. Each direction starts from None, walks every pair and ORs in the target
 * flag whenever the source contains the paired flag. Bits that appear in no pair are therefore
 * dropped.
 */
using System.Collections.Generic;
using System.Linq;
using WCDatabase.Models;

namespace WCWebService.Models.Base
{
    static class WSPermissionExt
    {
        public readonly static Dictionary<WSPermissionType, WCCPermissionType> _PermissionTypeMap = new Dictionary<WSPermissionType, WCCPermissionType>
        {
            { WSPermissionType.All, WCCPermissionType.All },
            { WSPermissionType.CardRead, WCCPermissionType.CardRead },
            { WSPermissionType.CardCreate, WCCPermissionType.CardCreate },
            { WSPermissionType.CardModify, WCCPermissionType.CardModify },
            { WSPermissionType.CardDelete, WCCPermissionType.CardDelete },
            { WSPermissionType.CardMove, WCCPermissionType.CardMove },
            { WSPermissionType.CategoryManage, WCCPermissionType.CategoryManage },
            { WSPermissionType.PermissionAssigner, WCCPermissionType.PermissionAssigner },
            { WSPermissionType.None, WCCPermissionType.None },
        };

        public static WSPermissionType ToWSPermissionType(this WCCPermissionType permissionType)
        {
            var target = WSPermissionType.None;
            for (var n = 0; n < _PermissionTypeMap.Count; n++)
            {
                var arr = _PermissionTypeMap.ToList();
                // HasFlag is true only when every bit of the paired value is set, so a composite
                // such as All is added only when all of its bits are present. For example, a
                // source holding CardRead and CardMove yields the matching CardRead and CardMove
                // flags.
                if (permissionType.HasFlag(arr[n].Value))
                {
                    target |= arr[n].Key;
                }
            }
            return target;
        }

        public static WCCPermissionType ToWCCPermissionType(this WSPermissionType permissionType)
        {
            var target = WCCPermissionType.None;
            for (var n = 0; n < _PermissionTypeMap.Count; n++)
            {
                var arr = _PermissionTypeMap.ToList();
                // This mirrors the loop above, testing the keys and adding the values.
                if (permissionType.HasFlag(arr[n].Key))
                {
                    target |= arr[n].Value;
                }
            }
            return target;
        }
    }
}
