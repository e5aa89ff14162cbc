/*
 * Entity for one audit row in WCCSystemLog: who acted, which action on which target and when, the
 * source and destination category, whether it succeeded, and a description.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Principal;

namespace WCDatabase.Models
{
    [Table("WCCSystemLog")]
    public class WCCSystemLog
    {
        /// <summary>
        /// Under EF conventions a long key named Id becomes a database-generated identity column.
        /// The two composite indexes are idx_account_fast_query on AccountGuid then AccountName,
        /// and idx_target_fast_query on TargetGuid then TargetGuidType; Order sets each column's
        /// position.
        /// </summary>
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        [Index("idx_account_fast_query", IsUnique = false, Order = 0)]
        public Guid AccountGuid { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        [MaxLength(WCStringLength.Normal)]
        [Index("idx_account_fast_query", IsUnique = false, Order = 1)]
        public string AccountName { get; set; }

        /// <summary>
        /// 动作类型，如创建，修改，导出等
        /// </summary>
        public WCCSysLogActionType ActionType { get; set; }

        /// <summary>
        /// 被操作对象的ID
        /// </summary>
        [Index("idx_target_fast_query", IsUnique = false, Order = 0)]
        public Guid TargetGuid { get; set; }

        /// <summary>
        /// 被操作对象的类型
        /// </summary> 
        [Index("idx_target_fast_query", IsUnique = false, Order = 1)]
        public WCCSysLogTargetType TargetGuidType { get; set; }

        /// <summary>
        /// 完成动作的时间
        /// </summary>
        public DateTime ActionTimeUTC { get; set; }

        /// <summary>
        /// 来源目录
        /// </summary>
        [MaxLength(WCStringLength.Normal)]
        public string CategorySource { get; set; }

        /// <summary>
        /// 目标目录
        /// </summary>
        [MaxLength(WCStringLength.Normal)]
        public string CategoryDestination { get; set; }

        /// <summary>
        /// 操作是否完成
        /// </summary>
        public bool ActionResult { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [MaxLength(WCStringLength.SystemLogDescription)]
        public string Description { get; set; }
        /// <summary>
        /// Starts every string as empty rather than null and both IDs as Guid.Empty, with
        /// ActionResult false and the action type Undefined. ActionTimeUTC holds the moment of
        /// construction, so a caller logging an action that happened earlier must overwrite it.
        /// </summary>
        public WCCSystemLog()
        {
            AccountGuid = Guid.Empty;
            TargetGuid = Guid.Empty;
            AccountName = String.Empty;
            ActionResult = false;
            CategorySource = String.Empty;
            CategoryDestination = String.Empty;
            Description = String.Empty;
            ActionType = WCCSysLogActionType.Undefined;
            ActionTimeUTC = DateTime.UtcNow;
        }

    }
}
