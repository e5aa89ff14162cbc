using System;
using System.Collections.Generic;

namespace WCWebService.Models.Base
{
    /// <summary>
    /// A request that can check its own input before any work is done.
    /// </summary>
    public interface IWSParameterCheck
    {
        bool IsValidInputParameter();
    }

    public interface IWSResult
    {
        bool Success { get; set; }
        string Desc { get; set; }
        WSRetCode RetCode { get; set; }
    }

    /// <summary>
    /// The identity, timestamps and row version every stored entry carries.
    /// </summary>
    public interface IWSBaseEntry
    {
        WSGuid Guid { get; set; }
        string RowVersion { get; set; }
        WSDateTime CreatedTimeUTC { get; set; }
        WSDateTime UploadTimeUTC { get; set; }
        WSDateTime ModifiedTimeUTC { get; set; }
    }

    public interface IWSRowVersion
    {
        string RowVersion { get; set; }
        bool IgnoreRowVersion { get; set; }
    }

    public interface IWSEncrypt
    {
        string EncryptTimestamp { get; set; }
        byte[] IV { get; set; }
    }

    public interface IWSCategoryMD5
    {
        string MD5 { get; set; }
        bool IgnoreMD5 { get; set; }
    }

    public interface IWSModifiedResult
    {
        WSGuid Guid { get; set; }
        WSDateTime ContactModifiedTimeUTC { get; set; }
        WSGuid UsualCategoryGuid { get; set; }
        WSGuid FavoriteCategoryGuid { get; set; }
    }

    /// <summary>
    /// A GUID as the client sends it: text, parsed only when used, so that bad text can be
    /// answered with GENERIC_INVALID_GUID_STRING.
    /// </summary>
    public class WSGuid
    {
        public string Value { get; set; }

        public WSGuid() { }

        public WSGuid(Guid guid)
        {
            Value = guid.ToString();
        }

        public static WSGuid Empty { get { return new WSGuid(System.Guid.Empty); } }

        /// <summary>
        /// True for null, for no text and for the all-zero GUID. Text that is not a GUID is not
        /// empty: ToGuid throws on it.
        /// </summary>
        public static bool IsNullOrEmpty(WSGuid guid)
        {
            Guid parsed;
            return guid == null || string.IsNullOrEmpty(guid.Value) ||
                (System.Guid.TryParse(guid.Value, out parsed) && parsed == System.Guid.Empty);
        }

        public Guid ToGuid()
        {
            return System.Guid.Parse(Value);
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A point in time as exchanged with the client (UTC).
    /// </summary>
    public class WSDateTime
    {
        public DateTime Value { get; set; }

        public WSDateTime() { }

        public WSDateTime(DateTime dateTime)
        {
            Value = dateTime;
        }

        public DateTime ToDateTime()
        {
            return Value;
        }
    }

    public enum WSClientType
    {
        WPF = 0,
        WebBrowser = 1,
        CabinetW10Mobile = 2,
    }

    /// <summary>
    /// Rights on a category; the flags are those of the stored permission.
    /// </summary>
    [Flags]
    public enum WSPermissionType : long
    {
        None = 0,
        CardRead = 1 << 8,
        CardCreate = 1 << 9,
        CardModify = 1 << 10,
        CardDelete = 1 << 11,
        CardMove = 1 << 12,
        CategoryManage = CardRead | CardCreate | CardModify | CardDelete | CardMove | (1 << 13),
        PermissionAssigner = 1 << 14,
        All = 0xFFFFFFFF,
    }

    public enum WSImageSubType
    {
        Thumbnail = 0,
        Large = 1,
    }

    public class WSEntryInfo : IWSBaseEntry
    {
        public WSGuid Guid { get; set; }
        public string RowVersion { get; set; }
        public WSDateTime CreatedTimeUTC { get; set; }
        public WSDateTime UploadTimeUTC { get; set; }
        public WSDateTime ModifiedTimeUTC { get; set; }
        public string SHA1 { get; set; }
    }

    public class WSEntryInfoResult : WSResult, IWSBaseEntry
    {
        public WSGuid Guid { get; set; }
        public string RowVersion { get; set; }
        public WSDateTime CreatedTimeUTC { get; set; }
        public WSDateTime UploadTimeUTC { get; set; }
        public WSDateTime ModifiedTimeUTC { get; set; }
        public string SHA1 { get; set; }
    }

    public class WSMultiEntryInfoResult : WSResult
    {
        public List<WSEntryInfoResult> ResultSet { get; set; }

        public WSMultiEntryInfoResult()
        {
            ResultSet = new List<WSEntryInfoResult>();
        }
    }

    public class WSMultiResult : WSResult
    {
        public List<WSResult> ResultSet { get; set; }

        public WSMultiResult()
        {
            ResultSet = new List<WSResult>();
        }
    }
}
