using System;
using System.Collections.Generic;

namespace WCWebService.Models.Contact
{
    using WCWebService.Models.Base;

    public class WSContactEventImageInfo
    {
        public WSGuid Guid { get; set; }
        /// <summary>
        /// 是否已刪除
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 修改時間
        /// </summary>
        public WSDateTime ModifiedTimeUTC { get; set; }

        public string FilePath { get; set; }
        
        /// <summary>
        /// Copies only the four info fields into a new image. ThumbnailRawData is left null.
        /// </summary>
        public WSContactEventImage CopyToImage()
        {
            // The Guid and ModifiedTimeUTC references are shared with the source, not duplicated.
            WSContactEventImage image = new WSContactEventImage()
            {
                Guid = Guid,
                IsDeleted = IsDeleted,
                ModifiedTimeUTC = ModifiedTimeUTC,
                FilePath = FilePath
            };

            return image;
        }
    }

    public class WSContactEventImage : WSContactEventImageInfo
    {
        public byte[] ThumbnailRawData { get; set; }
    }

    public class WSContactEventAttachment
    {
        public WSGuid Guid { get; set; }
        /// <summary>
        /// 是否已刪除
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 修改時間
        /// </summary>
        public WSDateTime ModifiedTimeUTC { get; set; }

        public string FilePath { get; set; }

        public string OriginFilename { get; set; }
    }

    /// <summary>
    /// 聯絡人事件的基本結構。
    /// </summary>
    public class WSContactEventBase
    {
        public WSGuid Guid { get; set; }
        public WSGuid ContactGuid { get; set; }
        /// <summary>
        /// 是否已刪除
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 創建時間
        /// </summary>
        public WSDateTime CreatedTimeUTC { get; set; }
        /// <summary>
        /// 修改時間
        /// </summary>
        public WSDateTime ModifiedTimeUTC { get; set; }
        /// <summary>
        /// 紀錄文字 (UTF-8)
        /// </summary>
        public string ContentText { get; set; }
        /// <summary>
        /// 附件列表
        /// </summary>
        public WSContactEventAttachment[] Attachments { get; set; }
    }

    /// <summary>
    /// 不指定只由 Server 提供結果或進行逐項覆蓋的方式更新名片事件內容。
    /// </summary>
    public class WSContactEvent : WSContactEventBase
    {
        /// <summary>
        /// 事件圖片列表
        /// </summary>
        public WSContactEventImage[] Images { get; set; }
    }
    


    /// <summary>
    /// Starting an event edit needs only the card's GUID.
    /// </summary>
    public class WSContactEventEditBeginRequest : IWSParameterCheck
    {
        /// <summary>
        /// 名片 GUID
        /// </summary>
        public WSGuid ContactGuid { get; set; }

        public bool IsValidInputParameter()
        {
            bool bRet = !WSGuid.IsNullOrEmpty(ContactGuid);

            return bRet;
        }
    }

    public class WSContactEventEditActionRequest : IWSParameterCheck
    {
        /// <summary>
        /// FS 起始之後約定的 token。
        /// 必需要先透過 WCWebService 啓始此 token，其他動作是在 FS 指定目錄中審核。
        /// </summary>
        public WSGuid RequestToken { get; set; }
        /// <summary>
        /// FS 中目錄指定名片事件的 GUID
        /// </summary>
        public WSGuid ContactEventGuid { get; set; }

        /// <summary>
        /// FS 中目錄進行業務的動作型態
        /// </summary>
        public WSContactEventActionType ActionType { get; set; }

        

        public WSGuid ContactEventImageGuid { get; set; }

        public string UploadedEventImageFilename { get; set; }



        public WSGuid ContactEventAttachmentGuid { get; set; }

        public string UploadedEventAttachmentFilename { get; set; }


        /// <summary>
        /// 進行修改註記文字的動作時需要帶入要修改之後的全部文字內容。
        /// </summary>
        public string UpdateEventText { get; set; }

        /// <summary>
        /// The token and event GUID are always required. The other checks depend on ActionType, and
        /// types not listed here need nothing more. UpdateEventText is never checked, so an empty
        /// text passes.
        /// </summary>
        public bool IsValidInputParameter()
        {
            // These are checked before the action type, so every action fails when either one is
            // missing.
            if (WSGuid.IsNullOrEmpty(RequestToken) || WSGuid.IsNullOrEmpty(ContactEventGuid))return false;

            // 添加圖片到 FS 時必檢查圖片 GUID 與已上傳圖片檔名
            if (ActionType == WSContactEventActionType.AddEventImage)
            {
                if (WSGuid.IsNullOrEmpty(ContactEventImageGuid) ||
                    string.IsNullOrEmpty(UploadedEventImageFilename))return false;
            }

            // 刪除 FS 裡的圖片時必須檢查圖片 GUID
            if (ActionType == WSContactEventActionType.DeleteEventImage)
            {
                if(WSGuid.IsNullOrEmpty(ContactEventImageGuid))return false;
            }

            // 添加附件到 FS 時必需檢查附件 GUID 與已上傳附件檔名
            if (ActionType == WSContactEventActionType.AddEventAttachment)
            {
                if (WSGuid.IsNullOrEmpty(ContactEventAttachmentGuid) ||
                    string.IsNullOrEmpty(UploadedEventAttachmentFilename))return false;
            }

            // 刪除 FS 裡的附件時必須檢查附件 GUID
            if (ActionType == WSContactEventActionType.DeleteEventAttachment)
            {
                if(WSGuid.IsNullOrEmpty(ContactEventAttachmentGuid))return false;
            }
            
            return true;
        }
    }
    /// <summary>
    /// 名片事件編輯檔案操作結果
    /// </summary>
    public class WSContactEventEditActionResult : WSResult
    {
        /// <summary>
        /// 修改產生的 GUID 有可能是圖片 GUID 附件 GUID 或回存到 FS 前端供排序的檔名。
        /// </summary>
        public WSGuid ModifiedGuid { get; set; }
    }
    
    public class WSGetEventsByContactRequest : IWSParameterCheck
    {
        /// <summary>
        /// 聯絡人的GUID標識
        /// </summary>
        public WSGuid ContactGuid { get; set; }

        /// <summary>
        /// 是否傳回標記刪除的名片事件
        /// </summary>
        public bool IncludeDeleted { get; set; }

        /// <summary>
        /// 可空的修改時間，如提供本參數則相對應日期(WSDateTime)之後的事件才會回傳
        /// </summary>
        public WSDateTime EventModifiedTimeUTC { get; set; }

        /// <summary>
        /// Only ContactGuid is required. When EventModifiedTimeUTC is null, no time filter applies.
        /// </summary>
        public bool IsValidInputParameter()
        {
            bool isValid = !WSGuid.IsNullOrEmpty(ContactGuid);

            return isValid;
        }
    }
    /// <summary>
    /// 名片事件回傳
    /// </summary>
    public class WSContactEventResult : WSResult
    {
        /// <summary>
        /// 名片事件
        /// </summary>
        public WSContactEvent Event { get; set; }
    }

    /// <summary>
    /// 名片事件回傳集合
    /// </summary>
    public class WSMultiContactEventResult : WSResult
    {
        /// <summary>
        /// 名片事件回傳集合
        /// </summary>
        public List<WSContactEvent> ResultSet { get; set; }


        public WSMultiContactEventResult()
        {
            // Starts with an empty list so that events can be added directly.
            ResultSet = new List<WSContactEvent>();
        }
    }

    /// <summary>
    /// 名片事件參數的數量限制
    /// </summary>
    public class WSContactEventFileLimitResult : WSResult
    {
        /// <summary>
        /// 依據傳入的參數類型回傳對應的數量限制
        /// </summary>
        public int MaxNum { get; set; }
    }
}
