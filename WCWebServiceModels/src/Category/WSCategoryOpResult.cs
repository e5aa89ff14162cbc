using System;
using System.Collections.Generic;

namespace WCWebService.Models.Category
{
    using WCWebService.Models.Base;

    /// <summary>
    /// 目錄創建或獲取結果
    /// </summary>
    public class WSCategoryOpResult : WSResult
    {
        /// <summary>
        /// 目錄全局唯一标識符
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 目錄操作類型
        /// </summary>
        public WSCategoryOperationType OpType { get; set; }

        /// <summary>
        /// 收藏夾目錄Guid
        /// </summary>
        public WSGuid FavoriteGuid { get; set; }

        /// <summary>
        /// 常用目錄Guid
        /// </summary>
        public WSGuid UsualCategoryGuid { get; set; }

        /// <summary>
        /// 成功建立和修改有版本號一開始建立值爲1，每[建立|修改]一次加1可當版本號。
        /// </summary>
        public string RowVersion { get; set; }

        /// <summary>
        /// 目錄名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 目錄描述
        /// </summary>
        public string CategoryDescription { get; set; }

        /// <summary>
        /// 目錄创建时间
        /// </summary>
        public WSDateTime CreateTimeUTC { get; set; }

        /// <summary>
        /// 目錄最後修改時間
        /// </summary>
        public WSDateTime ModifiedTimeUTC { get; set; }

        /// <summary>
        /// 目錄中最後修改名片時間
        /// </summary>
        public WSDateTime ContactModifiedTimeUTC { get; set; }

        /// <summary>
        /// 当前请求目录客户端用户对应权限
        /// </summary>
        public WSPermissionType Permission { get; set; }

        /// <summary>
        /// 支持統一目錄同步計算MD5驗證
        /// </summary>
        public string MD5 { get; set; }
    }


    /// <summary>
    /// 多目錄創建或獲取結果
    /// </summary>
    public class WSMultiCategoryOpResult : WSResult
    {
        /// <summary>
        /// 目錄創建或獲取結果集
        /// </summary>
        public List<WSCategoryOpResult> ResultSet { get; set; }


        /// <summary>
        /// Starts with an empty list so that results can be added per operation.
        /// </summary>
        public WSMultiCategoryOpResult()
        {
            ResultSet = new List<WSCategoryOpResult>();
        }
    }

    /// <summary>
    /// 目錄樹結果
    /// </summary>
    public class WSCategoryTreeResult : WSResult
    {
        /// <summary>
        /// 目錄樹結果集
        /// </summary>
        public WSCategoryTreeNode[] Categories { get; set; }
    }

    /// <summary>
    /// 目錄列表結果
    /// </summary>
    public class WSCategoryListResult : WSResult
    {
        /// <summary>
        /// 目錄列表結果集
        /// </summary>
        public WSCategory[] Categories { get; set; }
    }

    /// <summary>
    /// 目錄詳情結果
    /// </summary>
    public class WSCategoryInfoResult : WSResult
    {
        /// <summary>
        /// 目錄Guid
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 目錄類型
        /// </summary>
        public WSCategoryTypeEnum Type { get; set; }

        /// <summary>
        /// 请求目录Guid
        /// </summary>
        public WSGuid RequestGuid { get; set; }
    }

    /// <summary>
    /// 目錄詳情結果列表
    /// </summary>
    public class WSMultiCategoryInfoResult : WSResult
    {
        /// <summary>
        /// 目錄詳情結果集
        /// </summary>
        public List<WSCategoryInfoResult> ResultSet { get; set; }


        public WSMultiCategoryInfoResult()
        {
            // Starts with an empty list so that results can be added per folder.
            ResultSet = new List<WSCategoryInfoResult>();
        }
    }
}
