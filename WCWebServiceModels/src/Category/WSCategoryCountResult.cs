/*
 * Result models reporting how many cards a category holds, either singly or as a list of
 * per-category results built on WSResult.
 */
using System;
using System.Collections.Generic;

namespace WCWebService.Models.Category
{
    using WCWebService.Models.Base;

    public class WSCategoryCountResult : WSResult
    {
        /// <summary>
        /// 目錄Guid
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 對應目錄類型
        /// </summary>
        public WSCategoryTypeEnum Type { get; set; }

        /// <summary>
        /// 目錄內的名片數
        /// </summary>
        public int Count { get; set; }


        public WSCategoryCountResult()
        {
            // Count starts at -1 rather than 0, so a result whose count was never filled in can be
            // told apart from an empty category.
            Count = -1;
        }
    }


    /// <summary>
    /// 多目錄內名片數結果
    /// </summary>
    public class WSMultiCategoryCountResult : WSResult
    {
        /// <summary>
        /// 目錄內名片數結果集
        /// </summary>
        public List<WSCategoryCountResult> ResultSet { get; set; }


        public WSMultiCategoryCountResult()
        {
            ResultSet = new List<WSCategoryCountResult>();
        }
    }
}
