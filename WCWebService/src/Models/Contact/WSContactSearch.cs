/*
 * Translates web-service contact search requests into database contact summary query objects: sort
 * order and paging, the date range, keyword conditions and the index position. Order types are
 * mapped through _orderMap, and an unmapped type falls back to the default order instead of
 * throwing. The Fill methods return their results through out parameters; a null output means the
 * request did not include that part.
 */
using System;
using System.Collections.Generic;
using WCDatabase.DataModels;
using WCWebService.Models.Contact;

namespace WCWebService.Models.Contact
{
    internal static class WSContactOrderTypeExt
    {
        /// <summary>
        /// Most names match across both sides, but not all: CreationTimestamp goes to InsertTime,
        /// ModificationTimestamp to ModifiedTime, and JobTitle to Job. The orders the database has
        /// no summary field for (flag, title, file name, import label, phonetic names, prefix,
        /// suffix, nick name) are not listed and fall back to the default order.
        /// </summary>
        private static readonly Dictionary<WSContactOrderType, WCContactSummaryFieldType> _orderMap = new Dictionary<WSContactOrderType, WCContactSummaryFieldType>
        {
            { WSContactOrderType.Default, WCContactSummaryFieldType.Default },
            { WSContactOrderType.CreationTimestamp, WCContactSummaryFieldType.InsertTime },
            { WSContactOrderType.ModificationTimestamp, WCContactSummaryFieldType.ModifiedTime },
            { WSContactOrderType.FirstName, WCContactSummaryFieldType.FirstName },
            { WSContactOrderType.LastName, WCContactSummaryFieldType.LastName },
            { WSContactOrderType.MiddleName, WCContactSummaryFieldType.MiddleName },
            { WSContactOrderType.Company, WCContactSummaryFieldType.Company },
            { WSContactOrderType.JobTitle, WCContactSummaryFieldType.Job },
            { WSContactOrderType.Department, WCContactSummaryFieldType.Department },
        };

        /// <summary>
        /// Example: an order type such as the title order is not in _orderMap, so it returns
        /// WCContactSummaryFieldType.Default.
        /// </summary>
        internal static WCContactSummaryFieldType ToWCContactSummaryFieldType(this WSContactOrderType src)
        {
            if (_orderMap.ContainsKey(src))
            {
                return _orderMap[src];
            }
            return WCContactSummaryFieldType.Default;
        }
    }
}

namespace WCWebService.Models.Contact
{
    internal static class WSContactSearchExt
    {


        public static void FillPageInfo(this WSPageInfo src, out WCContactSummaryOrder destOrder, out WCContactSummaryPageInfo destPageInfo)
        {
            destOrder = new WCContactSummaryOrder();
            destOrder.OrderBy = src.OrderBy.ToWCContactSummaryFieldType();
            destOrder.Desc = src.Descending;

            destPageInfo = new WCContactSummaryPageInfo();
            // The paging numbers are copied unchanged, with no range check here.
            destPageInfo.PerPage = src.NumPerPage;
            destPageInfo.Page = src.PageNum;
        }

        public static void FillQueryCondition(this WSQueryCondition src, out WCContactQueryCondition destQueryCondition, out WCContactSummaryDateRange destDateRange)
        {
            // Both outputs start as null, so a request without a DateRange or QuerySet gives null
            // for that output.
            destDateRange = null;
            destQueryCondition = null;
            if (src.DateRange != null)
            {
                destDateRange = new WCContactSummaryDateRange();
                destDateRange.IsCreateTime = src.DateRange.IsCreateTime;
                // A null begin or end time leaves that bound unset on destDateRange, while the
                // other bound can still be set.
                if (src.DateRange.BeginTimeUTC != null)
                {
                    destDateRange.BeginDate = src.DateRange.BeginTimeUTC.ToDateTime();
                }
                if (src.DateRange.EndTimeUTC != null)
                {
                    destDateRange.EndDate = src.DateRange.EndTimeUTC.ToDateTime();
                }
            }

            if (src.QuerySet != null)
            {
                // A QuerySet that is present but empty still produces a non-null condition with no
                // query fields; only a null QuerySet gives null.
                destQueryCondition = new WCDatabase.DataModels.WCContactQueryCondition();
                destQueryCondition.IsOr = src.IsOr;
                foreach (var queryfield in src.QuerySet)
                {
                    var queryField = new WCDatabase.DataModels.WCContactQueryField();
                    queryField.Value = queryfield.Keyword;
                    queryField.FieldType = queryfield.ConditionField.ToWCContactQueryFieldType();
                    destQueryCondition.QueryFields.Add(queryField);
                }
            }
           
        }

        public static void FillIndexInfo(this WSContactIndex src, out WCContactIndexInfo destIndexInfo)
        {
            destIndexInfo = null;
            // A null WSContactIndex can be passed, because extension methods may be called on
            // null; it gives a null destIndexInfo.
            if (src == null)
            {
                return;
            }
            destIndexInfo = new WCContactIndexInfo();
            destIndexInfo.Index = src.Index;
            destIndexInfo.KeyType = src.KeyType.ToContactIndexingType();
            destIndexInfo.IndexType = src.IndexType.ToContactIndexingType();
        }
    }
}
