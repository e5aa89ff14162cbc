using System;

namespace WCWebService.Models.Contact
{
    /// <summary>
    /// Kind of a contact image. The names of each kind stand for one value.
    /// </summary>
    public enum WSImageType
    {
        IDPhoto = 0,
        ID_PHOTO = IDPhoto,
        FrontCard = 1,
        CONTACT_FRONT_CARD = FrontCard,
        RearCard = 2,
        CONTACT_REAR_CARD = RearCard,
    }

    /// <summary>
    /// What a contact result carries: its summary, its full detail, or both.
    /// </summary>
    [Flags]
    public enum WSContactResultType
    {
        FILL_OP_RESULT_NONE = 0,
        FILL_OP_RESULT_INFO = 1,
        FILL_OP_RESULT_DETAIL = 2,
    }

    /// <summary>
    /// Which name an index letter is taken from.
    /// </summary>
    public enum WSContactIndexType
    {
        FirstName = 0,
        LastName = 1,
        CompanyName = 2,
    }

    /// <summary>
    /// Which alphabet an index letter belongs to.
    /// </summary>
    public enum WSContactIndexKeyType
    {
        English = 0,
        Japanese = 1,
        Korea = 2,
        Zhuyin = 3,
        Pinyin = 4,
        Stroke = 5,
    }

    public enum WSContactOrderType
    {
        Default = 0,
        FlagStatus,
        Title,
        Filename,
        ImportLabel,
        CreationTimestamp,
        ModificationTimestamp,
        FirstName,
        FirstNamePhonetic,
        LastName,
        LastNamePhonetic,
        MiddleName,
        MiddleNamePhonetic,
        Prefix,
        Suffix,
        NickName,
        Company,
        CompanyPhonetic,
        JobTitle,
        Department,
    }

    public enum WSContactOpType
    {
        UPDATE = 0,
        MOVE = 1,
        DELETE = 2,
        COPY = 3,
    }

    public enum WSContactQueryFieldType
    {
        AllFields = 0,
        Name = 1,
        Company = 2,
        Phone = 3,
        Email = 4,
        Address = 5,
        Url = 6,
        IM = 7,
        CustomField = 8,
        PublicNote = 9,
        Event = 10,
    }

    public enum WSContactSummaryFieldType
    {
        Default = 0,
    }

    [Flags]
    public enum WSHasImageType
    {
        None = 0x00,
        Front = 0x01,
        Rear = 0x02,
        IDPhoto = 0x04,
    }

    /// <summary>
    /// The country layout an address is written in.
    /// </summary>
    public enum WSAddressFormatType
    {
        None = 0,
        Undefined = None,
        ChinaHongKong = 1,
        English = 2,
        Europe = 3,
        Japan = 4,
        TaiwanKorea = 5,
        Singapore = 6,
        India = 7,
        Canada = 8,
        Russia = 9,
        Hungary = 10,
    }

    /// <summary>
    /// Language of an address; its values are those of the stored language code.
    /// </summary>
    public enum WSLanguageCode
    {
        Undefined = 0,
    }

    /// <summary>
    /// Event edit actions. The names of each action stand for one value.
    /// </summary>
    public enum WSContactEventActionType
    {
        Add = 0,
        AddImage = 1,
        AddEventImage = AddImage,
        AddAttachment = 2,
        AddEventAttachment = AddAttachment,
        Delete = 3,
        DeleteImage = 4,
        DeleteEventImage = DeleteImage,
        DeleteAttachment = 5,
        DeleteEventAttachment = DeleteAttachment,
        UpdateEvent = 6,
        Complete = 7,
        Cancel = 8,
    }

    public enum WSModifiedType
    {
        CONTACT = 0,
        CONTACTIMG = 1,
        CONTACTEVENT = 2,
        CONTACTEVENTIMG = 3,
        CONTACTEVENTATTACH = 4,
    }

    public enum WSModifiedContactStatus
    {
        MODIFIED = 0,
        DELETED = 1,
        JUSTMOVED = 2,
    }

    /// <summary>
    /// FULL returns the changes; COUNT only their number.
    /// </summary>
    public enum WSModifiedDataRequestMode
    {
        FULL = 0,
        COUNT = 1,
    }

    public enum WSPageModifiedDataType
    {
        CONTACT = 0,
        CONTACT_IMAGE = 1,
        CONTACT_EVENT = 2,
        CONTACT_EVENT_IMAGE = 3,
        CONTACT_EVENT_ATTACHMENT = 4,
        MOVED_CONTACT = 5,
    }

    public enum WSSearchScopeType
    {
        ALL = 0,
        ANYTYPE = 1,
        FAVORITE = 2,
        FAVORITE_BY_ANYTYPE = 3,
        USUAL = 4,
        USUAL_BY_ANYTYPE = 5,
    }

    public enum WSUploadType
    {
        Information = 0,
        Photo = 1,
    }
}
