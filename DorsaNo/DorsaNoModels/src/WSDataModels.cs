/*
 * Request and result shapes for listing and fetching contacts and contact images. Lists go through
 * WSInfoListRequest, which returns lightweight WSContactInfo or WSContactImageInfo entries. Full
 * records are then fetched by guid with WSContactRequest or WSContactImageRequest. Every result
 * class extends WSResult, so each answer carries a success flag, a return code and a description.
 * Each list result starts with an empty ResultSet, and each request checks its own parameters
 * through IsValidParameter.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaNo.Models.ContactFields;

namespace DorsaNo.Models
{
    /// <summary>
    /// Selects which kind of entry a WSInfoListRequest lists.
    /// </summary>
    public enum WSInfoType
    {
        ContactInfoCollection = 0,
        ContactImageInfoCollection
    }

    /// <summary>
    /// Role of a contact image.
    /// </summary>
    public enum WSContactImageType
    {
        AvatarImage = 0,
        PhotoImage,
        LogoImage
    }

    /// <summary>
    /// Size of image to return. Thumb is 0, so it is the default when no value is set.
    /// </summary>
    public enum WSContactImageSizeType
    {
        Thumb = 0,
        Origin
    }

    /// <summary>
    /// Lists contacts or images modified since a time, oldest change first.
    /// </summary>
    public class WSInfoListRequest
    {
        public WSInfoType Type { get; set; }

        public WSToken Token { get; set; }

        public WSDateTime ClientTimeUTC { get; set; }

        /// <summary>
        /// Lower bound of the modified time (UTC); none for all.
        /// </summary>
        public WSDateTime FromModifiedTimeUTC { get; set; }

        public bool SkipDeletedRecords { get; set; }

        /// <summary>
        /// The most entries to return.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Only the token and Count are checked; Type, ClientTimeUTC and FromModifiedTimeUTC are
        /// not. A null Token short-circuits before Token.IsValidParameter is reached. A token with
        /// an empty Value fails, and so does a Count of 0 or less: Count = 0 gives false, Count =
        /// 50 with a non-empty token gives true.
        /// </summary>
        public bool IsValidParameter()
        {
            return Token != null && Token.IsValidParameter() && Count > 0;
        }
    }

    /// <summary>
    /// Result of a WSInfoListRequest; Type echoes the kind of entry asked for.
    /// </summary>
    public class WSInfoListResult : WSResult
    {
        public WSInfoType Type { get; set; }

        /// <summary>
        /// The constructor sets ResultSet to an empty list, so a new result never has a null
        /// ResultSet.
        /// </summary>
        public List<WSInfoResult> ResultSet { get; set; }

        /// <summary>
        /// Set separately from ResultSet, so nothing here keeps it equal to ResultSet.Count.
        /// </summary>
        public int ResultSetCount { get; set; }

        public WSInfoListResult()
        {
            ResultSet = new List<WSInfoResult>();
        }
    }

    /// <summary>
    /// Has one slot for a contact entry and one for an image entry, plus its own success fields per
    /// entry.
    /// </summary>
    public class WSInfoResult : WSResult
    {
        public WSContactInfo Contact { get; set; }

        public WSContactImageInfo Image { get; set; }
    }

    /// <summary>
    /// Asks for contacts by their guids.
    /// </summary>
    public class WSContactRequest
    {
        public WSToken Token { get; set; }

        public WSDateTime ClientTimeUTC { get; set; }

        public List<WSGuid> GuidList { get; set; }

        /// <summary>
        /// A null GuidList fails, and so does an empty one. Guid texts are not parsed here, so a
        /// malformed guid passes this check and only fails later if ToGuid is called.
        /// </summary>
        public bool IsValidParameter()
        {
            return Token != null && Token.IsValidParameter() && GuidList != null && GuidList.Any();
        }
    }

    /// <summary>
    /// Asks for images by their guids.
    /// </summary>
    public class WSContactImageRequest : WSContactRequest
    {
        /// <summary>
        /// Only adds the image size; validation is inherited, so Size is never checked.
        /// </summary>
        public WSContactImageSizeType Size { get; set; }
    }

    /// <summary>
    /// Each entry carries its own WSResult, so one guid can fail while others succeed.
    /// </summary>
    public class WSContactListResult : WSResult
    {
        public List<WSContactResult> ResultSet { get; set; }

        public WSContactListResult()
        {
            ResultSet = new List<WSContactResult>();
        }
    }

    public class WSContactResult : WSResult
    {
        public WSContact Contact { get; set; }
    }

    public class WSContactVCardListResult : WSResult
    {
        public List<WSContactVCardResult> ResultSet { get; set; }

        public WSContactVCardListResult()
        {
            ResultSet = new List<WSContactVCardResult>();
        }
    }

    public class WSContactVCardResult : WSResult
    {
        /// <summary>
        /// The lowercase name is the serialized property name as it stands.
        /// </summary>
        public WSContactVCard vCard { get; set; }
    }

    public class WSContactImageListResult : WSResult
    {
        public List<WSContactImageResult> ResultSet { get; set; }

        public WSContactImageListResult()
        {
            ResultSet = new List<WSContactImageResult>();
        }
    }

    public class WSContactImageResult : WSResult
    {
        public WSContactImage ContactImage { get; set; }
    }

    /// <summary>
    /// Light description of a contact: identity, timestamps, a SHA1 text, deletion state and image
    /// entries, without the field data.
    /// </summary>
    public class WSContactInfo
    {
        public WSGuid Guid { get; set; }

        public WSDateTime CreatedTimeUTC { get; set; }

        public WSDateTime ModifiedTimeUTC { get; set; }

        public string SHA1 { get; set; }

        /// <summary>
        /// Path of the contact's category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Deleted contacts can still appear as entries unless the request sets SkipDeletedRecords.
        /// </summary>
        public bool IsDeleted { get; set; }

        public List<WSContactImageInfo> ImageInfo { get; set; }

        public string OwnerName { get; set; }
    }

    /// <summary>
    /// Full contact: the info fields plus every field list from ContactFields. Note and Birthday
    /// are single fields, not lists.
    /// </summary>
    public class WSContact : WSContactInfo
    {
        public List<WSName> Names { get; set; }
        public List<WSCompany> Companies { get; set; }
        public List<WSStringField> Emails { get; set; }
        public List<WSStringField> Phones { get; set; }
        public List<WSStringField> Urls { get; set; }
        public List<WSAddress> Addresses { get; set; }
        public List<WSInstantMessage> InstantMessages { get; set; }
        public List<WSDateField> Dates { get; set; }
        public List<WSStringField> Others { get; set; }
        public List<WSCustomField> CustomFields { get; set; }
        public WSStringField Note { get; set; }
        public WSDateField Birthday { get; set; }
    }

    /// <summary>
    /// Contact info plus the card as base64 text instead of structured fields.
    /// </summary>
    public class WSContactVCard : WSContactInfo
    {
        /// <summary>
        /// The vCard 2.1 text, UTF-8, as base64.
        /// </summary>
        public string vCardRawData { get; set; }
    }

    /// <summary>
    /// Light description of one image, tied to its contact by ContactGuid.
    /// </summary>
    public class WSContactImageInfo
    {
        public WSGuid Guid { get; set; }

        public WSGuid ContactGuid { get; set; }

        public WSDateTime CreatedTimeUTC { get; set; }

        public WSDateTime ModifiedTimeUTC { get; set; }

        public string SHA1 { get; set; }

        public WSContactImageType ImageType { get; set; }

        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// Full image: the info fields plus the size asked for and the image bytes.
    /// </summary>
    public class WSContactImage : WSContactImageInfo
    {
        public WSContactImageSizeType Size { get; set; }

        public byte[] RawBytes { get; set; }
    }
}
