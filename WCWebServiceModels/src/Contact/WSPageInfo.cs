/*
 * Paging parameters for card lists, covering page size, page number and sort order, with their
 * bounds checked before use.
 */
namespace WCWebService.Models.Contact
{
    using WCWebService.Models.Base;

    public class WSPageInfo : IWSParameterCheck
    {
        /// <summary>
        /// 每頁筆數(n)：系統允許每頁顯示n筆數，也可以視為一次取得最大數量
        /// </summary>
        public int NumPerPage { get; set; }

        /// <summary>
        /// 頁次
        /// </summary>
        public int PageNum { get; set; }

        /// <summary>
        /// 排序條件
        /// </summary>
        public WSContactOrderType OrderBy { get; set; }

        /// <summary>
        /// true反向排序，false正樣排序
        /// </summary>
        public bool Descending { get; set; }

        public bool IsValidInputParameter()
        {
            // Page size must lie in 10..1000 inclusive, so 5 or 1001 fail, and PageNum must be at
            // least 1.
            bool bRet = (NumPerPage >= 10);
            bRet &= (NumPerPage <= 1000);

            bRet &= (PageNum >= 1);

            return bRet;
        }
    }
}
