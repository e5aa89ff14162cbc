/*
 * Caches per-token contact state in the session: a validity flag, category and contact Guids, the
 * contact itself and up to three images. Each value is stored under a key built from the token and
 * an ObjectType, so different tokens never share entries. AddToken marks a token valid, SetContact
 * also writes a ContactCached marker, and ClearTokenObjects removes several of a token's entries
 * at once. Image calls first map WSImageType to an ObjectType and reject unmapped types.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WCWebService.Models;
using WCWebService.Models.Contact;

namespace WCWebService.Sessions
{
    class ContactSession : Session, ISession
    {
        public ContactSession() : base() { }

        public ContactSession(string apiKey) : base(apiKey) { }

        public ContactSession(ISession obj) : base(obj) { }

        /// <summary>
        /// Each member names one kind of value kept per token; its name becomes the key suffix, so
        /// renaming a member changes the stored keys.
        /// </summary>
        internal enum ObjectType
        {
            Token,
            CategoryGuid,
            ContactGuid,
            Contact,
            ContactCached,
            IDPhoto,
            FrontCard,
            RearCard,
        }

        /// <summary>
        /// Format "N" writes the Guid as 32 hex digits without hyphens, so a contact Guid entry
        /// gets the key "ContactSession_" + those 32 digits + "_ContactGuid".
        /// </summary>
        string GetKey(Guid token, ObjectType type)
        {
            return "ContactSession_" + token.ToString("N") + "_" + type.ToString();
        }


        public void SetCategoryGuid(Guid token, Guid categoryGuid)
        {
            var key = GetKey(token, ObjectType.CategoryGuid);
            Set<Guid>(key, categoryGuid);
        }

        public Guid GetCategoryGuid(Guid token)
        {
            var key = GetKey(token, ObjectType.CategoryGuid);
            return Get<Guid>(key);
        }

        /// <summary>
        /// Tests the ContactCached marker written by SetContact, not the Contact entry itself.
        /// </summary>
        public bool IsCachedContact(Guid token)
        {
            var key = GetKey(token, ObjectType.ContactCached);
            return ContainsKey(key);
        }

        public void SetContactGuid(Guid token, Guid contactGuid)
        {
            var key = GetKey(token, ObjectType.ContactGuid);
            Set<Guid>(key, contactGuid);
        }

        public Guid GetContactGuid(Guid token)
        {
            var key = GetKey(token, ObjectType.ContactGuid);
            return Get<Guid>(key);
        }

        public void AddToken(Guid token)
        {
            var key = GetKey(token, ObjectType.Token);
            Set<bool>(key, true);
        }

        /// <summary>
        /// Reads the flag written by AddToken; ClearTokenObjects removes that flag.
        /// </summary>
        public bool IsValidToken(Guid token)
        {
            var key = GetKey(token, ObjectType.Token);
            return Get<bool>(key);
        }

        /// <summary>
        /// Removes the token flag, the contact and the three image entries. CategoryGuid,
        /// ContactGuid and ContactCached are not in this list, so those entries stay and
        /// IsCachedContact can still return true afterwards.
        /// </summary>
        public void ClearTokenObjects(Guid token)
        {
            var types = new ObjectType[] { ObjectType.Token, ObjectType.Contact, ObjectType.IDPhoto, ObjectType.FrontCard, ObjectType.RearCard };
            foreach(var type in types)
            {
                var key = GetKey(token, type);
                Remove(key);
            }
        }

        /// <summary>
        /// Writes the contact first, then the ContactCached marker that IsCachedContact checks.
        /// </summary>
        public void SetContact(Guid token, WSContact contact)
        {
            var key = GetKey(token, ObjectType.Contact);
            Set<WSContact>(key, contact);

            key = GetKey(token, ObjectType.ContactCached);
            Set<bool>(key, true);
        }

        public WSContact GetContact(Guid token)
        {
            var key = GetKey(token, ObjectType.Contact);
            return Get<WSContact>(key);
        }

        /// <summary>
        /// Only these three image types are mapped; ToObjectType throws for any other type.
        /// </summary>
        static readonly Dictionary<WSImageType, ObjectType> _img_map = new Dictionary<WSImageType, ObjectType>()
        {
            { WSImageType.ID_PHOTO, ObjectType.IDPhoto },
            { WSImageType.CONTACT_FRONT_CARD, ObjectType.FrontCard },
            { WSImageType.CONTACT_REAR_CARD, ObjectType.RearCard },
        };

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any type missing from _img_map, so all three
        /// image accessors fail the same way on an unmapped type.
        /// </summary>
        ObjectType ToObjectType(WSImageType imgType)
        {
            if (_img_map.ContainsKey(imgType))
                return _img_map[imgType];
            throw new ArgumentOutOfRangeException("not supported image type.");
        }

        public bool IsCachedContactImage(Guid token, WSImageType imageType)
        {
            var type = ToObjectType(imageType);
            var key = GetKey(token, type);
            return ContainsKey(key);
        }

        public void SetContactImage(Guid token, WSContactImage image)
        {
            var type = ToObjectType(image.ImageType);
            var key = GetKey(token, type);
            Set<WSContactImage>(key, image);
        }

        public WSContactImage GetContactImage(Guid token, WSImageType imageType)
        {
            var type = ToObjectType(imageType);
            var key = GetKey(token, type);
            return Get<WSContactImage>(key);
        }
    }
}
