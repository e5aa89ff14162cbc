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

    public enum WSContactIndexType
    {
        SortablePhonetic = 0,
        NamePhonetic = 1,
        Note = 2,
    }

    public enum WSContactIndexKeyType
    {
        SortableNameKeywords = 0,
        SortableOtherKeywords = 1,
        SortablePhoneKeywords = 2,
        SortableAll = 3,
        NameGuid = 4,
        Note = 5,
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
        CreatedTimeUTC = 0,
        Name,
        Phonetic,
        Company,
        Email,
        Phone,
        PhoneByContactFilter,
        Note,
        CustomField,
        Birthday,
        GroupName,
    }

    public enum WSContactSummaryFieldType
    {
        Default = 0,
    }

    public enum WSHasImageType
    {
        FromLocalOnly = 0,
        FromServerOnly = 1,
        FromLocalAndServer = 2,
        NoImage = 3,
    }

    public enum WSAddressFormatType
    {
        Undefined = 0,
        None,
        Portable,
        Standard,
        Partial,
        NoStreetName,
        LastLnFirst,
        LastLnFirst2,
        CityState,
        StateCityZip,
        Korea,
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
