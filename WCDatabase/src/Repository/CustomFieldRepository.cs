/*
 * Keeps the custom field definitions and enforces two rules before writing: a count limit and
 * field names that are unique. The limit is read from DbInfoRepository once, in the constructor.
 * Adds, updates and removes first run their checks, then save through the shared context. After
 * that, each one records a change time under the db_custom_field_last_modified_time key through a
 * helper DbInfoRepository built on the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCResources;
using WCDatabase.Models;
using WCDatabase.DataModels;
using System.Data.Entity;

namespace WCDatabase.Repository
{
    /// <summary>
    /// Each public method returns a RetCode rather than throwing for a limit, duplicate-name or
    /// not-found case.
    /// </summary>
    public class CustomFieldRepository : Repository<WCCCustomFieldSetting>
    {
        /// <summary>
        /// Read once in the constructor, so a limit changed later in DbInfo is not seen by this
        /// instance.
        /// </summary>
        private int nMaxCustomFields;

        public CustomFieldRepository(DbContext context) : base(context)
        {
            var repoDbInfo = new DbInfoRepository(context);
            // When the db_custom_field_max_count key is absent this is 0, and then AddCustomField
            // rejects every add because Count() >= 0 always holds.
            nMaxCustomFields = repoDbInfo.CustomFieldMaxCount;
            repoDbInfo.Dispose();
        }

        public IQueryable<WCCCustomFieldSetting> GetAllCustomFields()
        {
            return Set.OrderBy(obj => obj.FieldName);
        }

        /// <summary>
        /// 根据Guid值, 查询指定的自定义字段属性
        /// </summary>
        /// <param name="csfdGuid">Guid值</param>
        /// <returns>查询得到的WCCCustomFieldSetting对象</returns>
        public WCCCustomFieldSetting GetByGuid(Guid csfdGuid)
        {
            return Set.Find(csfdGuid);
        }

        private WCCCustomFieldSetting GetByFieldName(string strFieldName)
        {
            // SingleOrDefault throws if two rows share a name; the checks in AddCustomField and
            // UpdateCustomField keep at most one row per name.
            return Set.Where(obj => obj.FieldName.Equals(strFieldName))
                .SingleOrDefault();
        }

        private void UpdateDbInfoLastModifiedTimeUTC()
        {
            // The helper writes through the shared Context, and its instant-save flag starts true,
            // so the timestamp is saved at once in a second SaveChanges call, separate from the
            // entity save.
            var repoDbInfo = new DbInfoRepository(Context);
            repoDbInfo.LastModifiedTimeUTC_CustomField = DateTime.UtcNow;
        }

        /// <summary>
        /// 添加一个新的自定义字段
        /// </summary>
        public RetCode AddCustomField(WCCCustomFieldSetting csfd)
        {
            //需要检测已存在的实例个数是否已经到达了限制
            if (Set.Count() >= nMaxCustomFields)
            {
                return RetCode.ErrorReachLimitation;
            }

            //因为FieldName比较特殊，存在与Repeater的DataItem冲突的可能性， 
            //故要求FieldName不能重复，不能与已存在的任何FieldName相同
            if (GetByFieldName(csfd.FieldName) != null)
            {
                return RetCode.ErrorItemExisted;
            }

            Set.Add(csfd);
            var nSaveResult = Context.SaveChanges();
            // This runs even when nSaveResult is 0, so the timestamp moves on a save that wrote
            // nothing.
            UpdateDbInfoLastModifiedTimeUTC();

            //只有写入操作有返回值不为0的情况下，才返回True
            return (nSaveResult == 0) ? RetCode.False : RetCode.True;
        }

        /// <summary>
        /// 更新内容，如果没有可以更新的记录则返回ErrorItemNotFound
        /// </summary>
        /// <param name="oriCsfdGuid">要更新的Guid。</param>
        /// <param name="csfd">要更新到的新内容。</param>
        public RetCode UpdateCustomField(Guid oriCsfdGuid, WCCCustomFieldSetting csfd)
        {
            WCCCustomFieldSetting editItem = GetByGuid(oriCsfdGuid);
            if (editItem == null)
            {
                return RetCode.ErrorItemNotFound;
            }

            //因为FieldName比较特殊，存在与Repeater的DataItem冲突的可能性， 
            //故要求FieldName不能重复，不能与已存在的任何FieldName相同
            var found = GetByFieldName(csfd.FieldName);
            // Finding the edited item itself means the name did not change, which is allowed.
            if (found != null)
            {
                //如果存在，且不是自己，那么存在冲突，返回ErrorItemExisted
                if (found.Guid.Equals(editItem.Guid) == false)
                {
                    return RetCode.ErrorItemExisted;
                }
            }
            //不存在，或者存在自己，均继续执行更新操作

            editItem.FieldName = csfd.FieldName;
            editItem.IsRecog = csfd.IsRecog;
            editItem.KeywordRecog = csfd.KeywordRecog;
            editItem.KeywordLang = csfd.KeywordLang;

            // The save count is not checked here, so True is returned even when nothing changed.
            Context.SaveChanges();
            UpdateDbInfoLastModifiedTimeUTC();

            return RetCode.True;
        }

        /// <summary>
        /// 从数据集中移除一个指定的自定义字段
        /// </summary>
        /// <param name="csfdGuid">要移除的自定义字段Guid</param>
        public RetCode RemoveCustomField(Guid csfdGuid)
        {
            WCCCustomFieldSetting csfdToRemove = GetByGuid(csfdGuid);
            if (csfdToRemove == null)
            {
                // A missing Guid gives ErrorInvalidParameter here, unlike the ErrorItemNotFound
                // that UpdateCustomField returns.
                return RetCode.ErrorInvalidParameter;
            }

            Set.Remove(csfdToRemove);
            var nSaveResult = Context.SaveChanges();
            UpdateDbInfoLastModifiedTimeUTC();

            //只有写入操作有返回值不为0的情况下，才返回True
            return (nSaveResult == 0) ? RetCode.False : RetCode.True;
        }
    }
}
