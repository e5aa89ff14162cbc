/*
 * Defines the shapes that contact requests and answers use: a contact with its labelled fields and
 * image infos, then the update, move, delete and copy operations, lists of changed data with their
 * paging, search, and a create that runs as token, uploads and commit. Most requests implement
 * IWSParameterCheck. Their IsValidInputParameter checks only presence and simple ranges: guids
 * that WSGuid.IsNullOrEmpty does not count as empty, row versions unless ignored, and page numbers
 * from 1. A batch request passes only when it is non-empty and every element passes. Result
 * classes derive from WSResult and start with empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WCWebService.Models.Contact
{
    using WCWebService.Models.Base;
    using WCWebService.Models.Category;

    #region Contact and its fields

    /// <summary>
    /// Every field type below inherits this Label, which sits beside its own value parts.
    /// </summary>
    public class WSFieldBase
    {
        public string Label { get; set; }
    }

    public class WSNameField : WSFieldBase
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PhoneticFirstName { get; set; }
        public string PhoneticLastName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
    }

    public class WSCompanyField : WSFieldBase
    {
        public string Name { get; set; }
        public string PhoneticName { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
    }

    public class WSAddressField : WSFieldBase
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string GPS { get; set; }
        public WSAddressFormatType Format { get; set; }
        public WSLanguageCode LangCode { get; set; }
    }

    public class WSStringField : WSFieldBase
    {
        public string StrValue { get; set; }
    }

    public class WSDateField : WSFieldBase
    {
        public WSDateTime DateValue { get; set; }
    }

    public class WSCustomField : WSFieldBase
    {
        public WSGuid CustomGuid { get; set; }
        public string StrValue { get; set; }
    }

    public class WSInstantMessageField : WSFieldBase
    {
        public string User { get; set; }
        public string Service { get; set; }
    }

    /// <summary>
    /// A contact with all its fields.
    /// </summary>
    public class WSContact : IWSBaseEntry
    {
        /// <summary>
        /// The identity, row version and timestamps come from IWSBaseEntry; the fields after them
        /// hold the card content.
        /// </summary>
        public WSGuid Guid { get; set; }
        public string RowVersion { get; set; }
        public WSDateTime CreatedTimeUTC { get; set; }
        public WSDateTime UploadTimeUTC { get; set; }
        public WSDateTime ModifiedTimeUTC { get; set; }
        public string SHA1 { get; set; }
        public WSGuid CategoryGuid { get; set; }
        public WSNameField[] Names { get; set; }
        public WSCompanyField[] Companies { get; set; }
        public WSAddressField[] Addresses { get; set; }
        public WSInstantMessageField[] InstantMessages { get; set; }
        public WSCustomField[] CustomFields { get; set; }
        public WSStringField[] Phones { get; set; }
        public WSStringField[] Emails { get; set; }
        public WSStringField[] Urls { get; set; }
        public WSStringField[] Others { get; set; }
        /// <summary>
        /// Note and Birthday hold one value each, while every other field kind is an array of
        /// labelled entries.
        /// </summary>
        public WSStringField Note { get; set; }
        public WSDateField[] Dates { get; set; }
        public WSDateField Birthday { get; set; }
        public string OwnerName { get; set; }
        /// <summary>
        /// Image infos carry metadata only; the bytes travel in WSContactImage, which adds RawData
        /// and its size.
        /// </summary>
        public WSContactImageInfo[] ContactImageInfos { get; set; }
    }

    public class WSContactImageInfo : IWSBaseEntry
    {
        public WSGuid Guid { get; set; }
        public string RowVersion { get; set; }
        public WSDateTime CreatedTimeUTC { get; set; }
        public WSDateTime UploadTimeUTC { get; set; }
        public WSDateTime ModifiedTimeUTC { get; set; }
        public string SHA1 { get; set; }
        public WSGuid ContactGuid { get; set; }
        public WSImageType ImageType { get; set; }
        public int RecognizeLanguage { get; set; }
    }

    /// <summary>
    /// A contact image with its bytes in one size.
    /// </summary>
    public class WSContactImage : WSContactImageInfo, IWSParameterCheck
    {
        /// <summary>
        /// Says which of the two sizes, thumbnail or large, RawData holds.
        /// </summary>
        public WSImageSubType ImageSubType { get; set; }
        public byte[] RawData { get; set; }

        /// <summary>
        /// The image's contact must be named and the image must carry bytes.
        /// </summary>
        public bool IsValidInputParameter()
        {
            // A contact guid that is null, empty or all zeros fails here, as does a null or
            // zero-length RawData. Non-guid text passes and only fails later, when ToGuid parses
            // it. The image's own Guid is not checked.
            return !WSGuid.IsNullOrEmpty(ContactGuid) && RawData != null && RawData.Length > 0;
        }
    }

    public class WSContactImageResult : WSResult
    {
        public WSContactImage Image { get; set; }
    }

    #endregion

    #region Contact operations

    /// <summary>
    /// Carries the entry identity and timestamps of one contact, plus the contact in two forms:
    /// Info and the full Detail.
    /// </summary>
    public class WSContactResult : WSResult, IWSBaseEntry
    {
        public WSGuid Guid { get; set; }
        public string RowVersion { get; set; }
        public WSDateTime CreatedTimeUTC { get; set; }
        public WSDateTime UploadTimeUTC { get; set; }
        public WSDateTime ModifiedTimeUTC { get; set; }
        public string SHA1 { get; set; }
        public WSGuid CategoryGuid { get; set; }
        public WSContactResultType Type { get; set; }
        public WSContactInfo Info { get; set; }
        public WSContact Detail { get; set; }
    }

    public class WSMultiContactResult : WSResult
    {
        public List<WSContactResult> ResultSet { get; set; }

        public WSMultiContactResult()
        {
            // Starts empty, so callers can add results without a null check and an answer with no
            // contacts has an empty list.
            ResultSet = new List<WSContactResult>();
        }
    }

    public class WSUpdateContactInfo : IWSParameterCheck, IWSRowVersion
    {
        public WSContact Contact { get; set; }
        public string RowVersion { get; set; }
        public bool IgnoreRowVersion { get; set; }
        public WSContactResultType ResultType { get; set; }

        public bool IsValidInputParameter()
        {
            // Contact must be present, and RowVersion must hold non-whitespace text unless
            // IgnoreRowVersion is set. For example, IgnoreRowVersion false with RowVersion "  "
            // fails. The contact's contents are not checked here.
            return Contact != null && (IgnoreRowVersion || !string.IsNullOrWhiteSpace(RowVersion));
        }
    }

    public class WSMoveContactInfo : IWSParameterCheck
    {
        public WSGuid FromCategoryGuid { get; set; }
        public WSGuid ToCategoryGuid { get; set; }
        public WSContactResultType ResultType { get; set; }

        public bool IsValidInputParameter()
        {
            // Both categories must be named. A move whose source and target are the same category
            // is not refused here.
            return !WSGuid.IsNullOrEmpty(FromCategoryGuid) && !WSGuid.IsNullOrEmpty(ToCategoryGuid);
        }
    }

    public class WSDeleteContactInfo : IWSParameterCheck, IWSRowVersion
    {
        public string RowVersion { get; set; }
        public bool IgnoreRowVersion { get; set; }

        public bool IsValidInputParameter()
        {
            // Only the row version rule is checked; the enclosing WSContactRequest checks its own
            // Guid.
            return IgnoreRowVersion || !string.IsNullOrWhiteSpace(RowVersion);
        }
    }

    public class WSCopyContactInfo : IWSParameterCheck
    {
        public WSGuid ToCategoryGuid { get; set; }
        public WSCategoryTypeEnum Type { get; set; }
        public WSContactResultType ResultType { get; set; }

        public bool IsValidInputParameter()
        {
            // Only the target category is checked; Type and ResultType are not.
            return !WSGuid.IsNullOrEmpty(ToCategoryGuid);
        }
    }

    /// <summary>
    /// One contact operation; only the part that matches the operation type is read.
    /// </summary>
    public class WSContactRequest
    {
        public WSGuid Guid { get; set; }
        public WSUpdateContactInfo DoUpdate { get; set; }
        public WSMoveContactInfo DoMove { get; set; }
        public WSDeleteContactInfo DoDelete { get; set; }
        public WSCopyContactInfo DoCopy { get; set; }

        public bool IsValidInputParameter(WSContactOpType op)
        {
            // Every operation first needs the request Guid. After that only the part matching op
            // is checked, so a MOVE with DoUpdate filled and DoMove null fails. An op outside the
            // four cases gives false.
            if (WSGuid.IsNullOrEmpty(Guid)) return false;

            switch (op)
            {
                case WSContactOpType.UPDATE:
                    return DoUpdate != null && DoUpdate.IsValidInputParameter();
                case WSContactOpType.MOVE:
                    return DoMove != null && DoMove.IsValidInputParameter();
                case WSContactOpType.DELETE:
                    return DoDelete != null && DoDelete.IsValidInputParameter();
                case WSContactOpType.COPY:
                    return DoCopy != null && DoCopy.IsValidInputParameter();
                default:
                    return false;
            }
        }
    }

    public class WSMultiContactRequest
    {
        public WSContactRequest[] RequestSet { get; set; }

        public bool IsValidInputParameter(WSContactOpType op)
        {
            // A null or empty RequestSet fails, and so does any null element. One failing request
            // fails the whole batch.
            return RequestSet != null && RequestSet.Any() && RequestSet.All(r => r != null && r.IsValidInputParameter(op));
        }
    }

    #endregion

    #region Modified lists

    public class WSModifiedDataRequest : IWSParameterCheck
    {
        public WSGuid Guid { get; set; }
        public WSCategoryTypeEnum Type { get; set; }
        public WSModifiedDataRequestMode Mode { get; set; }
        public WSContactDateRange DateRange { get; set; }

        public bool IsValidInputParameter()
        {
            // Mode and Type are not checked. Whether the date range is valid is left to
            // WSContactDateRange's own check.
            return !WSGuid.IsNullOrEmpty(Guid) && DateRange != null && DateRange.IsValidInputParameter();
        }
    }

    public class WSMultiModifiedDataRequest : IWSParameterCheck
    {
        public WSModifiedDataRequest[] RequestSet { get; set; }

        public bool IsValidInputParameter()
        {
            // Same batch rule as above: non-empty, no null elements, and every request valid.
            return RequestSet != null && RequestSet.Any() && RequestSet.All(r => r != null && r.IsValidInputParameter());
        }
    }

    public class WSModifiedContactInfo
    {
        public WSGuid CategoryGuid { get; set; }
        public string SHA1 { get; set; }
        public WSModifiedContactStatus Status { get; set; }
    }

    public class WSModifiedContactImageInfo
    {
        public WSGuid ContactGuid { get; set; }
        public bool IsDeleted { get; set; }
        public string SHA1 { get; set; }
        public WSImageType ImageType { get; set; }
    }

    public class WSModifiedContactEventInfo
    {
        public WSGuid ContactGuid { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class WSModifiedContactEventImageInfo
    {
        /// <summary>
        /// Event image and attachment infos name both the contact and the event they belong to;
        /// contact image infos name only the contact.
        /// </summary>
        public WSGuid ContactGuid { get; set; }
        public WSGuid ContactEventGuid { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class WSModifiedContactEventAttachmentInfo
    {
        public WSGuid ContactGuid { get; set; }
        public WSGuid ContactEventGuid { get; set; }
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// One changed entry; the info part that matches Type is filled.
    /// </summary>
    public class WSModifiedInfo
    {
        public WSGuid Guid { get; set; }
        public WSModifiedType Type { get; set; }
        public WSDateTime CreatedTimeUTC { get; set; }
        public WSDateTime UploadTimeUTC { get; set; }
        public WSDateTime ModifiedTimeUTC { get; set; }
        public string RowVersion { get; set; }
        public WSModifiedContactInfo ContactInfo { get; set; }
        public WSModifiedContactImageInfo ContactImageInfo { get; set; }
        public WSModifiedContactEventInfo ContactEventInfo { get; set; }
        public WSModifiedContactEventImageInfo ContactEventImageInfo { get; set; }
        public WSModifiedContactEventAttachmentInfo ContactEventAttachmentInfo { get; set; }
    }

    public class WSModifiedResult : WSResult, IWSModifiedResult
    {
        public WSGuid Guid { get; set; }
        public WSDateTime ContactModifiedTimeUTC { get; set; }
        public WSGuid UsualCategoryGuid { get; set; }
        public WSGuid FavoriteCategoryGuid { get; set; }
        /// <summary>
        /// Both results start with empty lists. The count here is a long, while
        /// WSPageModifiedResult.TotalCount is an int.
        /// </summary>
        public List<WSModifiedInfo> ResultSet { get; set; }
        public long ResultCount { get; set; }

        public WSModifiedResult()
        {
            ResultSet = new List<WSModifiedInfo>();
        }
    }

    public class WSMultiModifiedResult : WSResult
    {
        public List<WSModifiedResult> ResultSet { get; set; }

        public WSMultiModifiedResult()
        {
            ResultSet = new List<WSModifiedResult>();
        }
    }

    public class WSPageModifiedDataRequest : IWSParameterCheck
    {
        public WSGuid Guid { get; set; }
        public WSCategoryTypeEnum Type { get; set; }
        public WSPageModifiedDataType QueryType { get; set; }
        public WSContactDateRange DateRange { get; set; }
        public int PageNum { get; set; }
        public int NumPerPage { get; set; }

        public bool IsValidInputParameter()
        {
            // PageNum counts from 1 and NumPerPage must be at least 1. PageNum 3 with NumPerPage
            // 50 passes; PageNum 0 fails. The repository's paged event queries in this document
            // use the same 1-based pageNumber, so page 3 at 50 per page skips 100 rows there.
            return !WSGuid.IsNullOrEmpty(Guid) && DateRange != null && DateRange.IsValidInputParameter() &&
                PageNum >= 1 && NumPerPage >= 1;
        }
    }

    public class WSPageToken : IWSParameterCheck
    {
        public string Token { get; set; }

        public WSPageToken() { }

        public WSPageToken(string token)
        {
            Token = token;
        }

        public bool IsValidInputParameter()
        {
            // A token is only checked for non-whitespace text; its content is not read here.
            return !string.IsNullOrWhiteSpace(Token);
        }
    }

    public class WSPageTokenRequest : IWSParameterCheck
    {
        public WSPageToken Token { get; set; }
        public int PageNum { get; set; }

        public bool IsValidInputParameter()
        {
            // Needs a non-blank token and a PageNum of at least 1. There is no per-page size here,
            // unlike WSPageModifiedDataRequest.
            return Token != null && Token.IsValidInputParameter() && PageNum >= 1;
        }
    }

    public class WSPageTokenResult : WSResult
    {
        public WSPageToken Token { get; set; }
        /// <summary>
        /// The token comes back with the time range that it covers.
        /// </summary>
        public WSDateTime FromDateTimeUTC { get; set; }
        public WSDateTime ToDateTimeUTC { get; set; }
    }

    public class WSPageModifiedResult : WSResult, IWSModifiedResult
    {
        public WSGuid Guid { get; set; }
        public WSDateTime ContactModifiedTimeUTC { get; set; }
        public WSGuid UsualCategoryGuid { get; set; }
        public WSGuid FavoriteCategoryGuid { get; set; }
        public List<WSModifiedInfo> ResultSet { get; set; }
        public int TotalCount { get; set; }
        /// <summary>
        /// Besides the page of changes, the answer repeats the paging, query type and time range,
        /// so the client can ask for the next page with the same values.
        /// </summary>
        public int PageNum { get; set; }
        public int NumPerPage { get; set; }
        public WSPageModifiedDataType QueryType { get; set; }
        public WSDateTime FromDateTimeUTC { get; set; }
        public WSDateTime ToDateTimeUTC { get; set; }

        public WSPageModifiedResult()
        {
            ResultSet = new List<WSModifiedInfo>();
        }
    }

    #endregion

    #region Search

    public class WSSearchScope
    {
        public WSSearchScopeType ScopeType { get; set; }
        /// <summary>
        /// InGuids lists the guids that the chosen scope type applies to.
        /// </summary>
        public WSGuid[] InGuids { get; set; }
    }

    public class WSQueryDateRange
    {
        public bool IsCreateTime { get; set; }
        public WSDateTime BeginTimeUTC { get; set; }
        public WSDateTime EndTimeUTC { get; set; }
    }

    public class WSQueryField
    {
        public string Keyword { get; set; }
        public WSContactQueryFieldType ConditionField { get; set; }
    }

    public class WSQueryCondition
    {
        public WSQueryDateRange DateRange { get; set; }
        public bool IsOr { get; set; }
        public WSQueryField[] QuerySet { get; set; }
    }

    public class WSContactSearchRequest : IWSParameterCheck
    {
        public WSSearchScope Scope { get; set; }
        public WSQueryCondition Condition { get; set; }
        public WSPageInfo PageInfo { get; set; }
        public WSContactIndex IndexInfo { get; set; }
        public WSContactResultType ContactType { get; set; }

        public bool IsValidInputParameter()
        {
            // Scope, Condition and PageInfo must be present, and PageInfo must pass its own check.
            // The contents of Scope and Condition are not checked.
            bool bRet = Scope != null && Condition != null && PageInfo != null && PageInfo.IsValidInputParameter();
            if (IndexInfo != null)
            {
                // IndexInfo is optional; when it is given it must pass too, and the &= keeps bRet
                // false once any check has failed.
                bRet &= IndexInfo.IsValidInputParameter();
            }
            return bRet;
        }
    }

    public class WSContactSearchResult : WSResult
    {
        public List<WSContactResult> ResultSet { get; set; }
        public int Total { get; set; }
        public WSPageInfo PageInfo { get; set; }
        public WSContactResultType ContactType { get; set; }

        public WSContactSearchResult()
        {
            ResultSet = new List<WSContactResult>();
        }
    }

    #endregion

    #region Create in three steps

    public class WSTokenRequest : IWSParameterCheck
    {
        public WSGuid ContactGuid { get; set; }
        public WSGuid CategoryGuid { get; set; }

        public bool IsValidInputParameter()
        {
            // The first step of a create: both the new contact's guid and its category must be
            // named before a request token is issued.
            return !WSGuid.IsNullOrEmpty(ContactGuid) && !WSGuid.IsNullOrEmpty(CategoryGuid);
        }
    }

    public class WSTokenResult : WSResult
    {
        /// <summary>
        /// The token returned here names the uploads and the commit of one create.
        /// </summary>
        public WSGuid RequestToken { get; set; }
    }

    /// <summary>
    /// One upload of a create: the contact (Information) or one of its images (Photo).
    /// </summary>
    public class WSUploadRequest : IWSParameterCheck
    {
        public WSGuid RequestToken { get; set; }
        public WSUploadType Type { get; set; }
        public WSContact Contact { get; set; }
        public WSContactImage ContactImage { get; set; }

        public bool IsValidInputParameter()
        {
            // The request token is checked first for every upload type.
            if (WSGuid.IsNullOrEmpty(RequestToken)) return false;

            switch (Type)
            {
                case WSUploadType.Information:
                    // An Information upload only needs a Contact object; its fields are not
                    // checked here.
                    return Contact != null;
                case WSUploadType.Photo:
                    // A Photo upload needs an image that names its contact and carries bytes. Any
                    // other upload type fails.
                    return ContactImage != null && ContactImage.IsValidInputParameter();
                default:
                    return false;
            }
        }
    }

    public class WSUploadCommitResult : WSResult
    {
        /// <summary>
        /// The commit answer gives entry info for the contact and for each of the three images:
        /// IDPhoto, FrontCard and RearCard.
        /// </summary>
        public WSEntryInfo Contact { get; set; }
        public WSEntryInfo IDPhoto { get; set; }
        public WSEntryInfo FrontCard { get; set; }
        public WSEntryInfo RearCard { get; set; }
    }

    #endregion
}
