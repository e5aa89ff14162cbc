using WCDatabase.Common;

namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// Field kinds of the contact view models; FieldType is cast to WCCContactFieldType when a
    /// field is saved, so each value is that type's.
    /// </summary>
    public enum FieldTypeCode
    {
        None = WCCContactFieldType.Undefined,
        Name = WCCContactFieldType.Name,
        Company = WCCContactFieldType.Company,
        Address = WCCContactFieldType.Address,
        InstantMessage = WCCContactFieldType.InstantMessage,
        Note = WCCContactFieldType.Note
    }

    /// <summary>
    /// Kinds of the contact's string fields, with WCCContactFieldType values.
    /// </summary>
    public enum WCCContactStringType
    {
        Other = WCCContactFieldType.Other
    }
}
