using System;
using System.Collections.Generic;

namespace WCWebService.Models.Contact
{
    using WCWebService.Models.Base;
    using WCWebService.Models.Category;

    /// <summary>
    /// 名片結果集修改的日期範圍
    /// </summary>
    public class WSContactDateRange : IWSParameterCheck
    {
        /// <summary>
        /// 修改時間：從，UTC時間
        /// </summary>
        public WSDateTime FromModifiedTimeUTC { get; set; }

        /// <summary>
        /// 修改時間：至，UTC時間
        /// </summary>
        public WSDateTime ToModifiedTimeUTC { get; set; }

        /// <summary>
        /// Only the start time is checked. The end time is not compared with the start.
        /// </summary>
        public bool IsValidInputParameter()
        {
            //
            // 修改時間：從，是必要，至，可省略，省略時覆蓋至目前UTC時間
            //
            bool bRet = (FromModifiedTimeUTC != null);

            return bRet;
        }
    }

    /// <summary>
    /// 名片縮寫作为索引
    /// </summary>
    public class WSContactIndex : IWSParameterCheck
    {
        /// <summary>
        /// 名片欄位索引類型
        /// </summary>
        public WSContactIndexType IndexType { get; set; }

        /// <summary>
        /// 取得的關鍵值類型
        /// </summary>
        public WSContactIndexKeyType KeyType { get; set; }

        /// <summary>
        /// 名字和姓氏縮寫索引，只有兩個欄位，如果單純只是搜尋名片用「*」即可
        /// </summary>
        public string Index { get; set; }

        public bool IsValidInputParameter()
        {
            // Index is limited to at most two characters, such as two initials or "*". A null
            // index leaves the list unfiltered, as an empty one does.
            bool bRet = ((Index == null) || (Index.Length <= 2));

            return bRet;
        }
    }

    /// <summary>
    /// 名片详细信息
    /// </summary>
    public class WSContactInfo : IWSBaseEntry
    {
        /// <summary>
        /// GUID標識
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 每次有修改都會有一個版本號
        /// </summary>
        public string RowVersion { get; set; }

        /// <summary>
        /// 建立時間
        /// </summary>
        public WSDateTime CreatedTimeUTC { get; set; }

        /// <summary>
        /// 上傳時間
        /// </summary>
        public WSDateTime UploadTimeUTC { get; set; }

        /// <summary>
        /// 修改時間
        /// </summary>
        public WSDateTime ModifiedTimeUTC { get; set; }

        /// <summary>
        /// 名片照片集合
        /// </summary>
        public List<WSContactImageInfo> ImageInfoSet { get; set; }

        /// <summary>
        /// 名片SHA1計算精蠱指紋
        /// </summary>
        public string SHA1 { get; set; }

        /// <summary>
        /// 名片所屬目錄GUID
        /// </summary>
        public WSGuid CategoryGuid { get; set; }

        /// <summary>
        /// 名
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// 中間名
        /// </summary>
        public string MiddleName { get; set; }

        /// <summary>
        /// 姓
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// 部門
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// 職稱
        /// </summary>
        public string Job { get; set; }

        /// <summary>
        /// 傳真
        /// </summary>
        public string Fax { get; set; }

        /// <summary>
        /// 電話
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 手機號碼
        /// </summary>
        public string CellPhone { get; set; }

        /// <summary>
        /// 網址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 電子郵件
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 住址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 名縮寫
        /// </summary>
        public string FirstNameIndex { get; set; }

        /// <summary>
        /// 姓縮寫
        /// </summary>
        public string LastNameIndex { get; set; }

        /// <summary>
        /// 公司縮寫
        /// </summary>
        public string CompanyIndex { get; set; }

        /// <summary>
        /// 名片擁有人姓名
        /// </summary>
        public string OwnerName { get; set; }


        public WSContactInfo()
        {
            // Starts with an empty image list so that image info can be added without a null
            // check.
            ImageInfoSet = new List<WSContactImageInfo>();
        }
    }

    /// <summary>
    /// 名片列表请求
    /// </summary>
    public class WSContactListRequest : IWSParameterCheck
    {
        /// <summary>
        /// 目錄FUID
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 依據目錄類型查詢名片列表。
        /// </summary>
        public WCWebService.Models.Category.WSCategoryTypeEnum CategoryType { get; set; }

        /// <summary>
        /// 名片結果集裡的名片類型
        /// </summary>
        public WSContactResultType ContactType { get; set; }

        /// <summary>
        /// 分頁參數
        /// </summary>
        public WSPageInfo PageInfo { get; set; }

        /// <summary>
        /// 名片索引參數
        /// </summary>
        public WSContactIndex IndexInfo { get; set; }

        public bool IsValidInputParameter()
        {
            // The folder GUID and valid paging are required. The null test on PageInfo comes first
            // so that its check is never called on null.
            bool bRet = ((!WSGuid.IsNullOrEmpty(Guid)) && (PageInfo != null) && PageInfo.IsValidInputParameter());

            // The index filter is optional and is checked only when it is given.
            if (IndexInfo != null)
            {
                bRet &= IndexInfo.IsValidInputParameter();
            }

            return bRet;
        }
    }

    /// <summary>
    /// 名片清單
    /// </summary>
    public class WSContactListResult : WSResult
    {
        /// <summary>
        /// 目錄FUID
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 目錄類別
        /// </summary>
        public WCWebService.Models.Category.WSCategoryTypeEnum Type { get; set; }

        /// <summary>
        /// 此次運算取目錄中最後更新一筆名片修改時間
        /// </summary>
        public WSDateTime ContactModifiedTimeUTC { get; set; }

        /// <summary>
        /// 目錄中總名片數量，可以用來計算是否需要換頁。
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 名片信息結果集
        /// </summary>
        public List<WSContactResult> ResultSet { get; set; }


        public WSContactListResult()
        {
            // Starts with an empty list. Total gives the full count, so clients can work out the
            // number of pages, for example 250 cards at 100 per page makes 3 pages.
            ResultSet = new List<WSContactResult>();
        }
    }
}
