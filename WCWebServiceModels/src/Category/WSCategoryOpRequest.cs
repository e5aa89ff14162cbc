/*
 * Request models for category create, update, delete, relative-path create and query operations.
 * WSCategoryOpRequest carries one sub-request per operation and validates only the one named by
 * the operation type it is given. WSMultiCategoryOpRequest applies that same check to each request
 * in a batch. Each sub-request checks its own required fields, and the parameterless checks on the
 * two wrapper types throw, so callers must pass the operation type.
 */
using System;
using System.Linq;

namespace WCWebService.Models.Category
{
    using WCWebService.Models.Base;

    /// <summary>
    /// 目錄創建信息類
    /// </summary>
    public class WSCreateCategoryInfo : IWSParameterCheck
    {
        /// <summary>
        /// 指定父目錄Guid
        /// </summary>
        public WSGuid ParentGuid { get; set; }

        /// <summary>
        /// 目錄名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 目錄描述
        /// </summary>
        public string CategoryDescription { get; set; }

        /// <summary>
        /// 需在目錄已存在時處理方式，可進入記取最後建立錯誤類型。
        /// </summary>
        public WSCreateCategoryOptionEnum Option { get; set; }

        public bool IsValidInputParameter()
        {
            // Both a parent GUID and a non-empty name are required; the description and Option are
            // not checked.
            if (WSGuid.IsNullOrEmpty(ParentGuid)) return false;

            if (string.IsNullOrEmpty(Name)) return false;

            return true;
        }
    }

    /// <summary>
    /// 目錄更新信息
    /// </summary>
    public class WSUpdateCategoryInfo : IWSParameterCheck, IWSRowVersion, IWSCategoryMD5
    {
        /// <summary>
        /// 指定目錄FUID，只有Creator可以開啟更新。
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 支持統一目錄同步計算MD5驗證
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// 指定更新目錄時略過MD5檢驗，true略過，false則須檢驗
        /// </summary>
        public bool IgnoreMD5 { get; set; }

        /// <summary>
        /// 目錄名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 目錄描述
        /// </summary>
        public string CategoryDescription { get; set; }

        /// <summary>
        /// 每次更新成功都會有一個版本號
        /// </summary>
        public string RowVersion { get; set; }

        /// <summary>
        /// 指定更新時略過RowVersion檢驗，true略過，false則須檢驗
        /// </summary>
        public bool IgnoreRowVersion { get; set; }

        public bool IsValidInputParameter()
        {
            // RowVersion must be non-empty whatever IgnoreRowVersion says.
            if (string.IsNullOrEmpty(RowVersion)) return false;

            // MD5 is required only when the MD5 check is not skipped, and a whitespace-only MD5
            // counts as missing.
            if (!IgnoreMD5 && string.IsNullOrWhiteSpace(MD5)) return false;

            // An update must change something: it fails only when both Name and
            // CategoryDescription are null or empty, so a new description with no name passes.
            if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(CategoryDescription)) return false;

            return true;
        }
    }

    /// <summary>
    /// 目錄刪除信息
    /// </summary>
    public class WSDeleteCategoryInfo : IWSParameterCheck, IWSRowVersion, IWSCategoryMD5
    {
        /// <summary>
        /// 指定目錄Guid，只有Creator可以刪除目錄。
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 支持統一目錄同步計算MD5驗證
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// 指定刪除目錄時略過MD5檢驗，true略過，false則須檢驗
        /// </summary>
        public bool IgnoreMD5 { get; set; }

        /// <summary>
        /// 用戶端目錄的RowVersion，爲了同步化行爲，每次更新成功都會有一個版本號
        /// </summary>
        public string RowVersion { get; set; }

        /// <summary>
        /// 指定刪除目錄時略過RowVersion檢驗，true略過，false則須檢驗
        /// </summary>
        public bool IgnoreRowVersion { get; set; }

        public bool IsValidInputParameter()
        {
            // Delete only requires a non-empty RowVersion; IgnoreRowVersion and IgnoreMD5 are not
            // consulted here.
            if (string.IsNullOrEmpty(RowVersion)) return false;

            return true;
        }
    }

    /// <summary>
    /// 相對目錄創建信息類
    /// </summary>
    public class WSCreateRelativeCategoryInfo : IWSParameterCheck
    {
        /// <summary>
        /// 相對目錄根GUID
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 相對路徑
        /// </summary>
        public string[] RelativePath { get; set; }

        /// <summary>
        /// 需在目錄已存在時處理方式，可進入記取最後建立錯誤類型。
        /// </summary>
        public WSCreateCategoryOptionEnum Option { get; set; }

        /// <summary>
        /// 自動規避名稱重複(相同代表已存在)。Option創建名稱衝突時可讓系統自動規避。
        /// </summary>
        public bool AutoAvoidNameConfliction { get; set; }

        public bool IsValidInputParameter()
        {
            // Needs a root GUID and at least one path segment; the segments themselves are not
            // inspected.
            bool bRet = ((false == WSGuid.IsNullOrEmpty(Guid)) && (RelativePath != null) && RelativePath.Any());

            return bRet;
        }
    }

    /// <summary>
    /// 查詢目錄參數
    /// </summary>
    public class WSQueryInfo : IWSParameterCheck
    {
        /// <summary>
        /// GUID識別號
        /// </summary>
        public WSGuid Guid { get; set; }

        public bool IsValidInputParameter()
        {
            // A query needs only a non-empty GUID.
            bool bRet = (!WSGuid.IsNullOrEmpty( Guid ));

            return bRet;
        }
    }

    /// <summary>
    /// 目錄操作參數
    /// </summary>
    public class WSCategoryOpRequest : IWSParameterCheck
    {
        /// <summary>
        /// 執行目錄創建操作
        /// </summary>
        public WSCreateCategoryInfo DoCreate { get; set; }

        /// <summary>
        /// 執行目錄更新操作
        /// </summary>
        public WSUpdateCategoryInfo DoUpdate { get; set; }

        /// <summary>
        /// 執行目錄刪除操作
        /// </summary>
        public WSDeleteCategoryInfo DoDelete { get; set; }

        /// <summary>
        /// 執行按相對路徑創建目錄操作
        /// </summary>
        public WSCreateRelativeCategoryInfo DoCreateByRelativePath { get; set; }

        /// <summary>
        /// 執行目錄詳情查看操作
        /// </summary>
        public WSQueryInfo DoQuery { get; set; }

        /// <summary>
        /// Calling this overload always throws NotSupportedException, because validation needs the
        /// operation type.
        /// </summary>
        [Obsolete("Use IsValidInputParameter(WSCategoryOperationType op) instead.")]
        public bool IsValidInputParameter()
        {
            throw new NotSupportedException("Use IsValidInputParameter(WSCategoryOperationType op) instead.");
        }

        /// <summary>
        /// 驗證操作參數
        /// </summary>
        /// <param name="op">目錄操作類型</param>
        /// <returns></returns>
        public bool IsValidInputParameter(WSCategoryOperationType op)
        {
            bool bRet = false;

            // Only the sub-request matching op is checked, and it must be present; the others may
            // be null or hold anything. For example, Delete with DoDelete null returns false even
            // if DoCreate is filled in.
            switch (op)
            {
                case WSCategoryOperationType.Create:
                    // The null test comes first, so the sub-request's own check is never called on
                    // a missing object.
                    bRet = ((DoCreate != null) && DoCreate.IsValidInputParameter());
                    break;
                case WSCategoryOperationType.Update:
                    bRet = ((DoUpdate != null) && DoUpdate.IsValidInputParameter());
                    break;
                case WSCategoryOperationType.Delete:
                    bRet = ((DoDelete != null) && DoDelete.IsValidInputParameter());
                    break;
                case WSCategoryOperationType.CreateByRelativePath:
                    bRet = ((DoCreateByRelativePath != null) && DoCreateByRelativePath.IsValidInputParameter());
                    break;
                case WSCategoryOperationType.Query:
                    bRet = DoQuery != null && DoQuery.IsValidInputParameter();
                    break;
                default:
                    // An operation type outside the five handled values throws rather than
                    // returning false.
                    throw new ArgumentOutOfRangeException("Invalid category operation type.");
            }

            return bRet;
        }
    }

    /// <summary>
    /// 目錄操作參數
    /// </summary>
    public class WSMultiCategoryOpRequest : IWSParameterCheck
    {
        /// <summary>
        /// 目錄操作參數集
        /// </summary>
        public WSCategoryOpRequest[] RequestSet { get; set; }

        /// <summary>
        /// This always throws, like the single-request version, so callers must pass the operation
        /// type.
        /// </summary>
        [Obsolete("Use IsValidInputParameter(WSCategoryOperationType opType) instead.")]
        public bool IsValidInputParameter()
        {
            throw new NotSupportedException("Use IsValidInputParameter(WSCategoryOperationType opType) instead.");
        }

        public bool IsValidInputParameter(WSCategoryOperationType opType)
        {
            // A null or empty batch is invalid.
            bool bRet = (RequestSet != null) && RequestSet.Any();

            if (false == bRet) return false;

            // Every request in the batch is checked against the same opType, so one call validates
            // only a single kind of operation; the first invalid request returns false.
            foreach (var cmd in RequestSet)
            {
                bRet &= cmd.IsValidInputParameter(opType);

                if (false == bRet) return false;
            }

            return bRet;
        }
    }
}
