/*
 * Converts database contact entries into web-service entry objects, and copies the creation time
 * back the other way. Each To method creates a new destination object and fills the shared fields
 * through UpdateToWSBaseEntry. The image variants then add SHA1. UpdateToWCCEntry writes onto an
 * existing entry rather than creating one.
 */
using System;
using WCDatabase.Models;
using WCWebService.Models.Contact;

namespace WCWebService.Models.Base
{
    static class WSEntryInfoExt
    {
        public static WSEntryInfo ToWSEntryInfo(this WCDatabase.Models.ContactImage src)
        {
            var dest = new WSEntryInfo();
            UpdateToWSBaseEntry(src, dest);
            // SHA1 is set here because UpdateToWSBaseEntry copies only the base fields, which do
            // not include it.
            dest.SHA1 = src.SHA1;
            return dest;
        }

        public static WSEntryInfoResult ToWSEntryInfoResult(this WCDatabase.Models.ContactImage src)
        {
            var dest = new WSEntryInfoResult();
            UpdateToWSBaseEntry(src, dest);
            dest.SHA1 = src.SHA1;
            return dest;
        }

        /// <summary>
        /// The new() constraint lets this build any base entry type. Only the base fields are
        /// filled, so a subtype's extra fields keep their defaults.
        /// </summary>
        public static T ToWSBaseEntry<T>(this IWCCEntry src)
            where T : IWSBaseEntry, new()
        {
            var dest = new T();
            UpdateToWSBaseEntry(src, dest);
            return dest;
        }

        /// <summary>
        /// Copies the Guid, the three UTC timestamps and the row version.
        /// </summary>
        public static void UpdateToWSBaseEntry<T>(this IWCCEntry src, T dest)
            where T : IWSBaseEntry
        {
            // Every timestamp and the Guid are wrapped in new web-service value objects instead of
            // being assigned directly.
            dest.Guid = new WSGuid(src.Guid);
            dest.CreatedTimeUTC = new WSDateTime(src.CreatedTimeUTC);
            dest.ModifiedTimeUTC = new WSDateTime(src.ModifiedTimeUTC);
            dest.UploadTimeUTC = new WSDateTime(src.UploadTimeUTC);
            dest.RowVersion = src.RowVersion;
        }

        /// <summary>
        /// Only CreatedTimeUTC is copied back, and it must be present; a null value throws
        /// ArgumentNullException.
        /// </summary>
        public static void UpdateToWCCEntry<T>(this IWSBaseEntry src, T dest)
            where T : IWCCEntry
        {
            if (src.CreatedTimeUTC == null)
            {
                throw new ArgumentNullException("CreatedTimeUTC MUST NOT be null.");
            }

            dest.CreatedTimeUTC = src.CreatedTimeUTC.ToDateTime();
        }
    }
}
