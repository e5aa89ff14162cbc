using System;

namespace WCDatabase.Models
{
    /// <summary>
    /// 表內含有Guid，且資料資料將會被傳送至Utility的Entry將會實作此介面。
    /// </summary>
    interface IWCCEntry
    {
        /// <summary>實體唯一的識別碼。
        /// </summary>
        Guid Guid { get; }

        /// <summary>新資料建立的時間。
        /// </summary>
        DateTime CreatedTimeUTC { set; get; }

        /// <summary>資料上傳到伺服器端時的時間。
        /// </summary>
        /// <remarks>
        /// 1.Utility與Server端的時間可能不相同，因此這個欄位會有UploadTime。
        /// 2.Server端同一時間也只會處理一個同步請求。
        /// </remarks>
        DateTime UploadTimeUTC { get; }

        /// <summary>最後修改的時間。
        /// </summary>
        DateTime ModifiedTimeUTC { get; }


        /// <summary>表格內容的版本。
        /// </summary>
        string RowVersion { get; }


        /// <summary>驗證表格內容完整性的雜湊值。
        /// </summary>
        string SHA1 { get; }

    }
}
