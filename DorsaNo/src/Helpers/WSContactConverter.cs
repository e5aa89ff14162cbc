/*
 * Converts contact data from the database layer into the web service's transfer objects. The
 * FillTo methods populate a destination object supplied by the caller and use the passed
 * WCCDbContext to build repositories for category paths, image details, owner names and custom
 * field names. FillToWSContactInVCard instead writes a WCContact as vCard 2.1 text, joining
 * per-field line builders through ConvertListToVCardString, then stores the UTF-8 bytes as Base64.
 * The ToX helpers map single fields, ConvertList applies them over lists and drops null results,
 * and a static map translates image types between the two layers.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using DorsaNo.Models;
using DorsaNo.Models.ContactFields;
using WCDatabase.DataModels;
using WCDatabase.Repository;
using WCDatabase.Models;
using WCDatabase.Common;

namespace DorsaNo.Helpers
{
    internal static class WSContactConverter
    {
        /// <summary>
        /// Fills dest from a Models.Contact. Only the first category mapping is reported, resolved
        /// to its path string, and image info is loaded through the repository. When the contact
        /// has no owner, the administrator account's name is used instead.
        /// </summary>
        public static void FillToWSContactInfo(this WCDatabase.Models.Contact src, WSContactInfo dest, WCCDbContext db)
        {
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.Guid = new WSGuid(src.Guid);
            dest.SHA1 = src.SHA1;

            var repCategory = new CategoryRepository(db);
            // Requires at least one category mapping, because First throws
            // InvalidOperationException on an empty set.
            var firstCategoryMap = src.CategorySet.First();
            var catguid = firstCategoryMap.CategoryGuid;
            var cate = repCategory.GetPathString(catguid);
            dest.Category = cate;

            dest.IsDeleted = src.IsDelete;

            var repContact = new ContactRepository(db);
            var imageInfos = repContact.GetContactImageInfos(src).ToList();
            dest.ImageInfo = imageInfos.ToWSContactImageInfoList();

            if (src.Owner == null)
            {
                var repAccount = new AccountRepository(db);
                dest.OwnerName = repAccount.GetAdmin().GetName();
            }
            else
                dest.OwnerName = src.Owner.GetName();
        }

        /// <summary>
        /// Does the same mapping for the WCContact data model. That model already carries its
        /// category Guid, image fields and owner name, so only the category path needs a repository
        /// lookup.
        /// </summary>
        public static void FillToWSContactInfo(this WCDatabase.DataModels.WCContact src, WSContactInfo dest, WCCDbContext db)
        {
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.Guid = new WSGuid(src.Guid);
            dest.SHA1 = src.SHA1;

            var catguid = src.CategoryGuid;
            var repCategory = new CategoryRepository(db);
            var cate = repCategory.GetPathString(catguid);
            dest.Category = cate;
            dest.IsDeleted = src.IsDeleted;

            dest.ImageInfo = src.ImageInfo.ToWSContactImageInfoList();

            var ownerName = src.OwnerName;
            dest.OwnerName = ownerName;
        }

        /// <summary>
        /// Writes src as a vCard 2.1 card with CRLF line endings. The order is: N, ORG/TITLE, ADR,
        /// TEL, EMAIL and URL lines for each list entry, then BDAY and NOTE, one FN line per name,
        /// an optional PHOTO, CATEGORIES, END:VCARD and an empty line. The whole text is encoded as
        /// UTF-8 and stored in dest.vCardRawData as Base64.
        /// </summary>
        public static void FillToWSContactInVCard(this WCDatabase.DataModels.WCContact src,WSContactVCard dest,WCCDbContext db)
        {
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            // The BodyName of UTF-8 is "utf-8", and it goes into every CHARSET= parameter so the
            // declared charset matches the bytes produced at the end.
            string strEncoding = encoding.BodyName;

            string vCardStream = "";

            string streamTemp = "BEGIN:VCARD\r\n";
            streamTemp += "VERSION:2.1\r\n";
            vCardStream += streamTemp;
            string strFieldTemp;
            strFieldTemp = ConvertListToVCardString<WCNameField, WCStringField>(src.Names, ToNameString, strEncoding);
            vCardStream += strFieldTemp;
            strFieldTemp = ConvertListToVCardString<WCCompanyField, WCStringField>(src.Companies, ToCompanyString, strEncoding);
            vCardStream += strFieldTemp;
            strFieldTemp = ConvertListToVCardString<WCAddressField, WCStringField>(src.Addresses, ToAddressString, strEncoding);
            vCardStream += strFieldTemp;
            strFieldTemp = ConvertListToVCardString<WCStringField, WCStringField>(src.Phones, ToPhoneString, strEncoding);
            vCardStream += strFieldTemp;
            strFieldTemp = ConvertListToVCardString<WCStringField, WCStringField>(src.Emails, ToEmailString, strEncoding);
            vCardStream += strFieldTemp;
            strFieldTemp = ConvertListToVCardString<WCStringField, WCStringField>(src.Urls, ToUrlString, strEncoding);
            vCardStream += strFieldTemp;
            // Both helpers return an empty string for a null field, so a missing birthday or note
            // adds no line.
            strFieldTemp = ToBdayString(src.Birthday);
            vCardStream += strFieldTemp;
            strFieldTemp = ToNoteString(src.Note, strEncoding);
            vCardStream += strFieldTemp;
            using (var repContact = new ContactRepository(db))
            {
               // The same ContactAid is passed to BuildFullName for each name, and its Name is
               // read right after each call to form that name's FN line.
               ContactAid t = new ContactAid();
                if (t != null)
                {
                    foreach (WCNameField i in src.Names)
                    {
                        repContact.BuildFullName(i, t);
                        strFieldTemp = "FN;CHARSET=" + strEncoding + ":" + t.Name + "\r\n";
                        vCardStream += strFieldTemp;
                    }
                }

                // Reloads the contact entity by Guid to reach its ImageSet and the raw image data.
                var contactIns = repContact.GetByGuidForContact(src.Guid);
                // SingleOrDefault gives null when there is no ID photo and throws
                // InvalidOperationException if the contact holds more than one.
                var imageSetAvatar = contactIns.ImageSet.SingleOrDefault(img => img.ImageType == WCCContactImageType.IDPhoto);
                if (imageSetAvatar != null)
                {
                   // Only the first raw data entry of the avatar is embedded. It is Base64-encoded
                   // on a single PHOTO line tagged as JPEG.
                   ContactImageRawData imageRawData = imageSetAvatar.ImageRawDataSet.FirstOrDefault();
                    if (imageRawData != null)
                    {
                        string str = System.Convert.ToBase64String(imageRawData.RawData);
                        strFieldTemp = "PHOTO;TYPE=JPEG;ENCODING=BASE64:" + str + "\r\n";
                        vCardStream += strFieldTemp;
                    }
                }
            }

            using(var repCategory = new CategoryRepository(db))
            {
                string strPath;
                strPath = repCategory.GetPathString(src.CategoryGuid, ushort.MaxValue);
                // Substring(1) drops the first character of the path and each backslash becomes a
                // comma. For example, \Work\Clients is written as
                // CATEGORIES;CHARSET=utf-8:Work,Clients. The path must be non-empty, since
                // Substring(1) throws on an empty string.
                strFieldTemp = "CATEGORIES;CHARSET=" + strEncoding + ":" + strPath.Substring(1).Replace("\\", ",") + "\r\n";
                vCardStream += strFieldTemp;
            }

            vCardStream += "END:VCARD\r\n";
            // The extra CRLF leaves a blank line after END:VCARD.
            vCardStream += "\r\n";

            var rawData = encoding.GetBytes(vCardStream);
            dest.vCardRawData = System.Convert.ToBase64String(rawData);
        }

        private static string PreCheckField(string str)
        {
            // Null or empty input yields an empty string, never null.
            string strTemp = "";
            if (!string.IsNullOrEmpty(str))
            {
                bool bComma = false;
                foreach (char ch in str)
                {
                    if (ch == '"')
                    {
                        strTemp += "\"" + ch.ToString() + "\"";
                    }
                    if (ch == ',')
                    {
                        bComma = true;
                    }
                    strTemp += ch;
                }
                // A value that contains a comma is wrapped in double quotes as a whole.
                if (bComma)
                {
                    strTemp = "\"" + strTemp + "\"";
                }
            }
            return strTemp;
        }

        /// <summary>
        /// Escapes vCard text. Backslashes are doubled first, so the backslashes added by the later
        /// replacements are not doubled again. Semicolons and commas come next, then line breaks.
        /// CRLF is replaced before lone CR and LF, so one Windows line break becomes a single \n
        /// rather than two. For example, A;B followed by CRLF and C becomes A\;B\nC. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string EscapeVCardValue(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            return str.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Writes the N property in vCard order: family;given;additional;prefix;suffix. Each part
        /// is escaped so an embedded semicolon cannot shift the components. Phonetic names are not
        /// written.
        /// </summary>
        private static WCStringField ToNameString(this WCNameField src, string strEncoding)
        {
            return new WCStringField
            {
                Value = "N;CHARSET=" + strEncoding + ":" + EscapeVCardValue(src.LastName) + ";" + EscapeVCardValue(src.FirstName) + ";" + EscapeVCardValue(src.MiddleName) + ";" + EscapeVCardValue(src.Prefix) + ";" + EscapeVCardValue(src.Suffix) + "\r\n"
            };
        }

        /// <summary>
        /// Emits two lines per company: ORG with name;department, and TITLE with the job title.
        /// TITLE is written even when the title is empty.
        /// </summary>
        private static WCStringField ToCompanyString(this WCCompanyField src, string strEncoding)
        {
            var str = new WCStringField();
            str.Value = "ORG;CHARSET=" + strEncoding + ":" + EscapeVCardValue(src.Name) + ";" + EscapeVCardValue(src.Department) + "\r\n"
            + "TITLE;CHARSET=" + strEncoding + ":" + EscapeVCardValue(src.JobTitle) + "\r\n";
            return str;
        }

        /// <summary>
        /// Only the work and home label markers map to a TYPE; any other or null label leaves TYPE
        /// empty. The first two ADR components (post office box and extended address) stay blank,
        /// so the street lands in the third position.
        /// </summary>
        private static WCStringField ToAddressString(this WCAddressField src, string strEncoding)
        {
            var str = new WCStringField();
            string strLabel = "";
            if (src.Label != null)
            {

                switch (src.Label)
                {
                    case "_$<work>$_":
                        strLabel = "WORK";
                        break;

                    case "_$<home>$_":
                        strLabel = "HOME";
                        break;

                    default:
                        break;
                }
            }
            str.Value = "ADR;TYPE=" + strLabel + ";CHARSET=" + strEncoding + ":;;" + EscapeVCardValue(src.Street) + ";" + EscapeVCardValue(src.City) + ";" + EscapeVCardValue(src.State) + ";" + EscapeVCardValue(src.ZIP) + ";" + EscapeVCardValue(src.Country) + "\r\n";
            return str;
        }

        /// <summary>
        /// TYPE defaults to VOICE, which is kept for a null or unrecognized label. For example, the
        /// marker "_$&lt;mobile&gt;$_" yields TEL;TYPE=CELL;CHARSET=utf-8: followed by the number,
        /// and the workfax marker maps to plain FAX. The number is written as stored, without
        /// EscapeVCardValue.
        /// </summary>
        private static WCStringField ToPhoneString(this WCStringField src, string strEncoding)
        {
            var str = new WCStringField();
            string strLabel = "VOICE";
            switch (src.Label)
            {
                case "_$<work>$_":
                    strLabel = "WORK";
                    break;

                case "_$<main>$_":
                    strLabel = "MAIN";
                    break;

                case "_$<home>$_":
                    strLabel = "HOME";
                    break;

                case "_$<mobile>$_":
                    strLabel = "CELL";
                    break;

                case "_$<pager>$_":
                    strLabel = "PAGER";
                    break;

                case "_$<workfax>$_":
                    strLabel = "FAX";
                    break;

                default:
                    break;
            }
            str.Value = "TEL;TYPE=" + strLabel + ";CHARSET=" + strEncoding + ":" + src.Value + "\r\n";
            return str;
        }

        /// <summary>
        /// The work and home markers become WORK or HOME, and any other label gives an empty TYPE.
        /// The address is written as stored, without escaping.
        /// </summary>
        private static WCStringField ToEmailString(this WCStringField src, string strEncoding)
        {
            var str = new WCStringField();
            string strLabel = "";
            if (src.Label != null)
            {
                switch (src.Label)
                {
                    case "_$<work>$_":
                        strLabel = "WORK";
                        break;

                    case "_$<home>$_":
                        strLabel = "HOME";
                        break;

                    default:
                        break;
                }
            }
            str.Value = "EMAIL;TYPE=" + strLabel + ";CHARSET=" + strEncoding + ":" + src.Value + "\r\n";
            return str;
        }

        /// <summary>
        /// Uses the same label handling as ToEmailString but produces URL lines.
        /// </summary>
        private static WCStringField ToUrlString(this WCStringField src, string strEncoding)
        {
            var str = new WCStringField();
            string strLabel = "";
            if (src.Label != null)
            {
                switch (src.Label)
                {
                    case "_$<work>$_":
                        strLabel = "WORK";
                        break;

                    case "_$<home>$_":
                        strLabel = "HOME";
                        break;

                    default:
                        break;
                }
            }
            str.Value = "URL;TYPE=" + strLabel + ";CHARSET=" + strEncoding + ":" + src.Value + "\r\n";
            return str;
        }

        /// <summary>
        /// Writes only the date, as yyyy-MM-dd, and drops the time of day. For example, 5 March
        /// 1990 gives BDAY:1990-03-05.
        /// </summary>
        private static string ToBdayString(this WCDateField src)
        {
            if (src == null)
            {
                return "";
            }
            return "BDAY:" + string.Format("{0:yyyy-MM-dd}", src.DateTime) + "\r\n";
        }

        /// <summary>
        /// The note is escaped, so its line breaks become \n and the property stays on one line.
        /// </summary>
        private static string ToNoteString(this WCLongStringField src, string strEncoding)
        {
            if (src == null)
            {
                return "";
            }
            return "NOTE;CHARSET=" + strEncoding + ":" + EscapeVCardValue(src.Value) + "\r\n";
        }

        /// <summary>
        /// Joins the Value of each converted entry in list order and skips null results. An empty
        /// list gives an empty string, and a null list throws when the foreach enumerates it.
        /// </summary>
        public static string ConvertListToVCardString<T, U>(List<T> srcList, Func<T, string, U> converter, string m_strEncoding)
            where T : Field where U : WCStringField
        {
            string strTemp = "";
            foreach (T t in srcList)
            {
                U dest = converter(t, m_strEncoding);
                if (dest != null)
                {
                    strTemp += dest.Value;
                }
            }
            return strTemp;
        }

        /// <summary>
        /// Copies the structured fields of a WCContact into dest; a deleted contact returns at once
        /// and leaves dest untouched. Names, companies and custom fields are converted with
        /// hasLabel false, so their labels are not copied. Emails, phones, URLs, addresses, instant
        /// messages, dates and others keep their labels.
        /// </summary>
        public static void FillToWSContact(this WCContact src,WSContact dest,WCCDbContext db)
        {
            if (src.IsDeleted)
                return;

            dest.Names = ConvertList<WCNameField, WSName>(src.Names, ToName, false);
            dest.Companies = ConvertList<WCCompanyField, WSCompany>(src.Companies, ToCompany, false);
            dest.Emails = ConvertList<WCStringField, WSStringField>(src.Emails, ToStringField);
            dest.Phones = ConvertList<WCStringField, WSStringField>(src.Phones, ToStringField);
            dest.Urls = ConvertList<WCStringField, WSStringField>(src.Urls, ToStringField);
            dest.Addresses = ConvertList<WCAddressField, WSAddress>(src.Addresses, ToAddress);
            dest.InstantMessages = ConvertList<WCInstantMessageField, WSInstantMessage>(src.InstantMessages, ToInstantMessage);
            dest.Dates = ConvertList<WCDateField, WSDateField>(src.Dates, ToDateField);
            dest.Others = ConvertList<WCStringField, WSStringField>(src.Others, ToStringField);
            
            // A custom field whose Guid is not among the defined custom fields converts to null,
            // and ConvertList drops it.
            var custMap = __GetCustomMap(db);
            dest.CustomFields = ConvertList<WCCustomField, WSCustomField>(src.CustomFields, s => s.ToCustomField(custMap), false);

            // A null note becomes a field holding an empty string, whereas a null birthday stays
            // null.
            dest.Note = ToStringField(src.Note);
            dest.Birthday = ToDateField(src.Birthday);
        }

        #region ToFields

        public static WSName ToName(this WCNameField src)
        {
            return new WSName
            {
                FirstName = src.FirstName,
                MiddleName = src.MiddleName,
                LastName = src.LastName,
                PhoneticFirstName = src.PhoneticFirstName,
                PhoneticLastName = src.PhoneticLastName,
                Prefix = src.Prefix,
                Suffix = src.Suffix
            };
        }

        public static WSCompany ToCompany(this WCCompanyField src)
        {
            return new WSCompany
            {
                Name = src.Name,
                PhoneticName = src.PhoneticName,
                JobTitle = src.JobTitle,
                Department = src.Department
            };
        }

        public static WSAddress ToAddress(this WCAddressField src)
        {
            return new WSAddress
            {
                Street = src.Street,
                Zip = src.ZIP,
                State = src.State,
                City = src.City,
                Country = src.Country,
                CountryCode = src.CountryCode,
                GPS = src.GPS
            };
        }

        public static WSInstantMessage ToInstantMessage(this WCInstantMessageField src)
        {
            return new WSInstantMessage
            {
                User = src.User,
                Service = src.Service
            };
        }

        public static WSStringField ToStringField(this WCStringField src)
        {
            return new WSStringField
            {
                StrValue = src.Value
            };
        }

        /// <summary>
        /// Accepts null and then returns an empty StrValue instead of null.
        /// </summary>
        public static WSStringField ToStringField(this WCLongStringField src)
        {
            return new WSStringField
            {
                StrValue = src != null ? src.Value : ""
            };
        }

        /// <summary>
        /// Null in gives null out; otherwise the DateTime is wrapped in a WSDateTime.
        /// </summary>
        public static WSDateField ToDateField(this WCDateField src)
        {
            if (src == null)
                return null;

            return new WSDateField
            {
                DateValue = new WSDateTime(src.DateTime)
            };
        }

        /// <summary>
        /// Builds a new list by converting each entry in order and leaves out null results. When
        /// hasLabel is true, each kept result takes the Label of its source entry. The source list
        /// must not be null.
        /// </summary>
        public static List<U> ConvertList<T,U>(List<T> srcList,Func<T,U> converter,bool hasLabel = true)
            where T : Field where U : WSField
        {
            List<U> ret = new List<U>();
            foreach (var t in srcList)
            {
                var s = converter(t);
                if (s != null)
                {
                    if (hasLabel)
                        s.Label = t.Label;
                    ret.Add(s);
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks up the field's display name by CustomGuid. An unknown Guid returns null, so
        /// ConvertList drops the field.
        /// </summary>
        public static WSCustomField ToCustomField(this WCCustomField src,Dictionary<Guid,string> customMap)
        {
            if (!customMap.ContainsKey(src.CustomGuid))
                return null;

            return new WSCustomField
            {
                Field = customMap[src.CustomGuid],
                Value = src.Value
            };
        }

        /// <summary>
        /// Loads every custom field definition and keys its FieldName by Guid. ToDictionary throws
        /// ArgumentException if two definitions share a Guid. It runs once per FillToWSContact call
        /// rather than once per field.
        /// </summary>
        private static Dictionary<Guid, string> __GetCustomMap(WCCDbContext db)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db is null.");
            }
            CustomFieldRepository reposotory = new CustomFieldRepository(db);
            var customFields = reposotory.GetAllCustomFields();
            var customMap = customFields.ToDictionary(fd => fd.Guid, fd => fd.FieldName);
            return customMap;
        }

        /// <summary>
        /// Produces one info object per image field, in source order, through
        /// FillWSContactImageInfo.
        /// </summary>
        public static List<WSContactImageInfo> ToWSContactImageInfoList(this List<WCDatabase.DataModels.WCImageField> srcList)
        {
            var ilist = new List<WSContactImageInfo>();

            foreach(var n in srcList)
            {
                WSContactImageInfo m = new WSContactImageInfo();
                n.FillWSContactImageInfo(m);
                ilist.Add(m);
            }

            return ilist;
        }

        public static void FillWSContactImageInfo(this WCDatabase.DataModels.WCImageField src, WSContactImageInfo dest)
        {
            dest.Guid = new WSGuid(src.Guid);
            dest.ContactGuid = new WSGuid(src.ContactGuid);
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.SHA1 = src.SHA1;
            // The indexer throws KeyNotFoundException for any image type missing from _imageMap.
            dest.ImageType = _imageMap[src.ImageType];
        }

        /// <summary>
        /// Translates database image types to service image types; only these three types can be
        /// converted.
        /// </summary>
        private static readonly Dictionary<WCCContactImageType, WSContactImageType> _imageMap = new Dictionary<WCCContactImageType, WSContactImageType>()
        {
            {WCCContactImageType.IDPhoto, WSContactImageType.AvatarImage}, 
            {WCCContactImageType.FrontCard, WSContactImageType.PhotoImage},
            {WCCContactImageType.RearCard, WSContactImageType.LogoImage}
        };

        private static readonly Dictionary<WCCContactImageSubType, WSContactImageSizeType> _sizeMap = new Dictionary<WCCContactImageSubType, WSContactImageSizeType>()
        {
            {WCCContactImageSubType.Thumbnail, WSContactImageSizeType.Thumb},
            {WCCContactImageSubType.Original, WSContactImageSizeType.Origin}
        };


        /// <summary>
        /// Maps the same fields as the WCImageField overload and also copies the deleted flag of
        /// the Models entity.
        /// </summary>
        public static void FillWSContactImageInfo(this WCDatabase.Models.ContactImage src, WSContactImageInfo dest)
        {
            dest.Guid = new WSGuid(src.Guid);
            dest.ContactGuid = new WSGuid(src.ContactGuid);
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.SHA1 = src.SHA1;
            dest.ImageType = _imageMap[src.ImageType];
            dest.IsDeleted = src.IsDelete;
        }

        /// <summary>
        /// Copies the raw bytes of the requested size into dest. dest.Size records the requested
        /// size before an ID photo is forced to Original, so an ID photo requested as Thumb reports
        /// Thumb but carries the original bytes. Any size other than Thumb selects the Original
        /// subtype. Throws when no raw data of the chosen subtype exists.
        /// </summary>
        public static void FillWSContactImage(this ContactImage src, WSContactImage dest, WSContactImageSizeType size)
        {
            ContactImageRawData imageraw = null;

            dest.Size = size;

            if (src.ImageType == WCCContactImageType.IDPhoto)
                size = WSContactImageSizeType.Origin;

            if (size == WSContactImageSizeType.Thumb)
            {
                imageraw = src.ImageRawDataSet.FirstOrDefault(obj => obj.SubType == WCCContactImageSubType.Thumbnail);
            }
            else
            {
                imageraw = src.ImageRawDataSet.FirstOrDefault(obj => obj.SubType == WCCContactImageSubType.Original);
            }

            if (imageraw == null)
            {
                throw new Exception("Failed to get the image by Size." + size.ToString());
            }

            dest.RawBytes = imageraw.RawData;
        }
        #endregion
    }
}
