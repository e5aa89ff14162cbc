/*
 * Maps database contact image records to web-service image models and translates the image type
 * and subtype enums between the two layers. Type conversion looks up the static maps in either
 * direction with LINQ Single, so only the three listed image types convert and any other value
 * throws InvalidOperationException. FillWith builds a full image that includes raw bytes loaded
 * for the requested subtype, while ToWSContactImageInfo produces the same metadata without image
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCDatabase.Common;
using WCWebService.Models;
using WCWebService.Models.Base;

namespace WCWebService.Models.Contact
{
    internal static class WSContactImageExtension
    {
        private static readonly Dictionary<WSImageType, WCCContactImageType> _imgTypeMap = new Dictionary<WSImageType, WCCContactImageType>
        {
            {WSImageType.IDPhoto, WCCContactImageType.IDPhoto},
            {WSImageType.FrontCard, WCCContactImageType.FrontCard},
            {WSImageType.RearCard, WCCContactImageType.RearCard},
        };

        /// <summary>
        /// Only two subtypes are supported; the web-service Large corresponds to the database
        /// Original.
        /// </summary>
        private static readonly Dictionary<WSImageSubType, WCCContactImageSubType> _imgSubTypeMap = new Dictionary<WSImageSubType, WCCContactImageSubType>
        {
            { WSImageSubType.Thumbnail, WCCContactImageSubType.Thumbnail },
            { WSImageSubType.Large, WCCContactImageSubType.Original },
        };

        /// <summary>
        /// This is a reverse lookup by value, which works because each database type appears only
        /// once in _imgTypeMap.
        /// </summary>
        internal static WSImageType ToWSImageType(this WCCContactImageType imageType)
        {
            return (from c in _imgTypeMap
                    where c.Value.Equals(imageType)
                    select c.Key).Single<WSImageType>();
        }

        internal static WCCContactImageType ToWCCContactImageType(this WSImageType imageType)
        {
            return (from c in _imgTypeMap
                    where c.Key.Equals(imageType)
                    select c.Value).Single<WCCContactImageType>();
        }


        public static WSContactImage ToWSContactImage(this WCDatabase.Models.ContactImage src, WSImageSubType subType)
        {
            var dest = new WSContactImage();

            dest.FillWith(src, subType);
            return dest;
        }

        public static void FillWith(this WSContactImage dest, WCDatabase.Models.ContactImage src, WSImageSubType subType)
        {
            // The shared base-entry fields are copied first by UpdateToWSBaseEntry, before the
            // image-specific fields.
            WSEntryInfoExt.UpdateToWSBaseEntry(src, dest);
            dest.ContactGuid = new WSGuid(src.ContactGuid);
            dest.RecognizeLanguage = src.RecognizeLanguage;
            // A null SHA1 is sent as an empty string.
            dest.SHA1 = src.SHA1 ?? "";

            // A subType that is not in _imgSubTypeMap throws here, after the fields above have
            // already been set on dest. Example: Large maps to Original, which selects the data to
            // load, while dest.ImageSubType keeps the requested Large.
            var dest_subType = (from c in _imgSubTypeMap where c.Key.Equals(subType) select c.Value).Single();
            dest.ImageType = src.ImageType.ToWSImageType();
            dest.ImageSubType = subType;
            dest.RawData = src.LoadImageData(dest_subType);
        }

        public static WSContactImageInfo ToWSContactImageInfo(this WCDatabase.Models.ContactImage src)
        {
            var dest = new WSContactImageInfo();
            WSEntryInfoExt.UpdateToWSBaseEntry(src, dest);
            dest.SHA1 = src.SHA1 ?? "";
            dest.ContactGuid = new WSGuid(src.ContactGuid);
            dest.ImageType = src.ImageType.ToWSImageType();
            dest.RecognizeLanguage = src.RecognizeLanguage;
            return dest;
        }
    }
}
