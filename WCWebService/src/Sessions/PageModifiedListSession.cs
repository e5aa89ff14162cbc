/*
 * Stores one paged request per page token together with a DateTime. Both values go under a key
 * built from "PageModifiedList_" and the token, and are read back together or removed with
 * RemovePageToken.
 */
using System;
using System.Web;
using WCWebService.Models;
using WCWebService.Models.Contact;

namespace WCWebService.Sessions
{
    public class PageModifiedListSession : Session, ISession
    {
        public PageModifiedListSession() : base() { }

        public PageModifiedListSession(string apiKey) : base(apiKey) { }

        public PageModifiedListSession(ISession obj) : base(obj) { }

        string GetKey(string token)
        {
            return "PageModifiedList_" + token;
        }

        public bool IsCachedToken(string token)
        {
            var key = GetKey(token);
            return ContainsKey(key);
        }

        public void RemovePageToken(string token)
        {
            var key = GetKey(token);
            Remove(key);
        }

        /// <summary>
        /// Request and date are packed into one Tuple, so a single key holds both and they are
        /// always read back as a pair.
        /// </summary>
        public void SetPageRequest<T>(string token, T request, DateTime toDT)
        {
            var obj = Tuple.Create<T, DateTime>(request, toDT);
            var key = GetKey(token);
            Set<Tuple<T, DateTime>>(key, obj);
        }

        public T GetPageRequest<T>(string token, out DateTime toDT)
        {
            // toDT gets the current UTC time first, so the out value is still set when no tuple is
            // found.
            toDT = DateTime.UtcNow;

            var key = GetKey(token);
            var obj = Get<Tuple<T, DateTime>>(key);
            // When the stored tuple is null, the result is default(T), which is null for reference
            // types, and toDT keeps the current UTC time.
            if (obj == null)
                return default(T);

            toDT = obj.Item2;
            return obj.Item1;
        }
    }
}
