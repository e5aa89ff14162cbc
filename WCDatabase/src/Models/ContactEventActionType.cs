using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// 編輯名片的行為。
    /// </summary>
    public enum ContactEventActionType
    {
        /// <summary>
        /// 另行為開始。
        /// </summary>
        CreateSession,

        /// <summary>
        /// 完成Event的修改。
        /// </summary>
        CreateEvent,

        /// <summary>
        /// 刪除事件。
        /// </summary>
        DeleteEvent,

        /// <summary>
        /// 新增圖片。
        /// </summary>
        AddEventImage,

        /// <summary>
        /// 刪除圖片。
        /// </summary>
        DeleteEventImage,

        /// <summary>
        /// 新增附檔。
        /// </summary>
        AddEventAttachment,

        /// <summary>
        /// 刪除附檔。
        /// </summary>
        DeleteEventAttachment,

        /// <summary>
        /// 更新文字資料。
        /// </summary>
        UpdateText,

        /// <summary>
        /// 完成一個單一的編輯行為。
        /// </summary>
        CompleteOneEventEdit,

        /// <summary>
        /// 工作期結束。
        /// </summary>
        CloseSession
    }
}
