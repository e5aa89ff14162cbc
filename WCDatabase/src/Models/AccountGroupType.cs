using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>帳號類別。
    /// </summary>
    public enum AccountGroupType
    {
        /// <summary>一般的使用者所屬群組。
        /// </summary>
        Normal = 0,
        /// <summary>系統使用的群組，此類群組不提供管理。
        /// </summary>
        System = 1
    }
}
