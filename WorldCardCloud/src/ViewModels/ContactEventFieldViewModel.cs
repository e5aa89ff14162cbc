/*
 * Holds a contact's discussion record in two forms. ContactEventFieldViewModel carries the full
 * record with its image and attachment entries, built new or from a WCEventField data model.
 * ContactEventFieldBriefViewModel is a flat copy for lists that keeps only has-image and
 * has-attachment flags in place of those lists. Image and attachment entries are created here with
 * empty URLs, and the event token is attached separately through SetEventToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCDatabase.DataModels;
using WCUtilSDK.Helpers;

namespace WorldCardCloud.ViewModels
{
    //洽談紀錄顯示於列表時的資料型態
    public class ContactEventFieldBriefViewModel
    {
        //洽談紀錄的guid
        public Guid Guid { get; set; }

        //洽談紀錄對應名片的guid
        public Guid ContactGuid { get; set; }

        //洽談紀錄的創建時間(UTC)
        public DateTime CreateTimeUTC { get; set; }
        //洽談紀錄的修改時間(UTC)
        public DateTime ModifiedTimeUTC { get; set; }
        //洽談紀錄的創建時間(Local Time)
        public String CreateTimeLocalString { get { return this.CreateTimeUTC.ToLocalTime().ToString(); } }
        //洽談紀錄的修改時間(Local Time)
        public String ModifiedTimeLocalString { get { return this.ModifiedTimeUTC.ToLocalTime().ToString(); } }

        //洽談紀錄的純文字內容
        public String TextContent { get; set; }
        /// <summary>
        /// Stored flags rather than computed ones, because the brief form keeps no image or
        /// attachment lists to inspect.
        /// </summary>
        public bool HasImage { get; set; }
        public bool HasAttachment { get; set; }

        public ContactEventFieldBriefViewModel() { }

        /// <summary>
        /// Copies the flags as evaluated at this moment from the full record's lists, so later
        /// changes to those lists do not reach the brief copy; EventToken and the lists themselves
        /// are not carried over.
        /// </summary>
        public ContactEventFieldBriefViewModel(ContactEventFieldViewModel eventField)
        {
            this.Guid = eventField.Guid;
            this.ContactGuid = eventField.ContactGuid;
            this.CreateTimeUTC = eventField.CreateTimeUTC;
            this.ModifiedTimeUTC = eventField.ModifiedTimeUTC;
            this.TextContent = eventField.TextContent;
            this.HasImage = eventField.HasImage;
            this.HasAttachment = eventField.HasAttachment;
        }
    }

    //物件型態的洽談紀錄資料，包含了image guid、attachment guid、url等
    public class ContactEventFieldViewModel
    {
        //洽談紀錄的guid
        public Guid Guid { get; set; }
        //洽談紀錄對應名片的guid
        public Guid ContactGuid { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays Guid.Empty until SetEventToken is called.
        /// </summary>
        public Guid EventToken { get; set; }

        //洽談紀錄的創建時間(UTC)
        public DateTime CreateTimeUTC { get; set; }
        //洽談紀錄的修改時間(UTC)
        public DateTime ModifiedTimeUTC { get; set; }
        //洽談紀錄的創建時間(Local Time)
        public String CreateTimeLocalString { get { return this.CreateTimeUTC.ToLocalTime().ToString(); } }
        //洽談紀錄的修改時間(Local Time)
        public String ModifiedTimeLocalString { get { return this.ModifiedTimeUTC.ToLocalTime().ToString(); } }

        //洽談紀錄的純文字內容
        public String TextContent { get; set; }
        //圖片的guid、filename、url
        public List<ContactEventImageViewModel> EventImages { get; set; }
        //附件的guid、filename、url
        public List<ContactEventAttachmentViewModel> EventAttachments { get; set; }
        /// <summary>
        /// Computed on each read with Any(), so EventImages must not be null, since Any() throws
        /// ArgumentNullException on a null list; every constructor here assigns a list.
        /// </summary>
        public bool HasImage { get { return this.EventImages.Any(); } }
        public bool HasAttachment { get { return this.EventAttachments.Any(); } }

        /// <summary>
        /// Creates a blank record with a fresh sequential guid. ContactGuid stays Guid.Empty here
        /// as in the other two constructors, and the two UtcNow reads can differ by a few ticks.
        /// </summary>
        public ContactEventFieldViewModel()
        {
            this.Guid = SequentialGuid.NewGuid();
            this.CreateTimeUTC = DateTime.UtcNow;
            this.ModifiedTimeUTC = DateTime.UtcNow;
            this.TextContent = String.Empty;
            this.EventImages = new List<ContactEventImageViewModel>();
            this.EventAttachments = new List<ContactEventAttachmentViewModel>();
        }

        /// <summary>
        /// Same as the parameterless form but keeps the caller's guid, for a record whose identity
        /// already exists.
        /// </summary>
        public ContactEventFieldViewModel(Guid eventGuid)
        {
            this.Guid = eventGuid;
            this.CreateTimeUTC = DateTime.UtcNow;
            this.ModifiedTimeUTC = DateTime.UtcNow;
            this.TextContent = String.Empty;
            this.EventImages = new List<ContactEventImageViewModel>();
            this.EventAttachments = new List<ContactEventAttachmentViewModel>();
        }

        /// <summary>
        /// Maps a stored record and throws NullReferenceException with a message when the model is
        /// missing. Each image entry gets the record's guid as EventGuid with empty Filename and
        /// Url, while each attachment entry takes its OriginFilename; FileExt is not set here.
        /// </summary>
        public ContactEventFieldViewModel(WCEventField eventField)
        {
            if (eventField == null)
                throw new NullReferenceException("洽談紀錄不存在");

            this.Guid = eventField.Guid;
            this.CreateTimeUTC = eventField.CreatedTimeUTC;
            this.ModifiedTimeUTC = eventField.ModifiedTimeUTC;
            this.TextContent = eventField.TextContent;
            this.EventImages = new List<ContactEventImageViewModel>();
            foreach (WCEventImage image in eventField.Images)
            {
                this.EventImages.Add(
                    new ContactEventImageViewModel()
                    {
                        Guid = image.Guid,
                        EventGuid = eventField.Guid,
                        Filename = string.Empty,
                        Url = string.Empty,
                    });
            }
            this.EventAttachments = new List<ContactEventAttachmentViewModel>();
            foreach (WCEventAttachment attachment in eventField.Attachments)
            {
                this.EventAttachments.Add(
                    new ContactEventAttachmentViewModel()
                    {
                        Guid = attachment.Guid,
                        EventGuid = eventField.Guid,
                        Filename = attachment.OriginFilename,
                        Url = string.Empty,
                    });
            }
        }

        /// <summary>
        /// Only place EventToken is assigned.
        /// </summary>
        public void SetEventToken(Guid eventToken)
        {
            this.EventToken = eventToken;
        }
    }

    //作為hardware device的輸出資料，含圖片url.
    public class ContactEventImageViewModel
    {
        //image的guid
        public Guid Guid { get; set; }
        //image對應event的guid
        public Guid EventGuid { get; set; }
        //image的檔案名稱(原始名稱)
        public String Filename { get; set; }
        //image的網址，因已經包含token，可以直接做為request URL使用
        public String Url { get; set; }
    }

    //作為hardware device的輸出資料，含附件url.
    public class ContactEventAttachmentViewModel
    {
        //attachment的guid
        public Guid Guid { get; set; }
        //attachment對應event的guid
        public Guid EventGuid { get; set; }
        //attachment的檔案名稱(原始名稱含副檔名)
        public String Filename { get; set; }
        //attachment的副檔名
        public String FileExt { get; set; }
        //attachment的網址，因已經包含token，可以直接做為request URL使用
        public String Url { get; set; }
    }
}
