/*
 * Represents an API access token that the client holds as an encrypted string and the server
 * tracks as a Guid in the client API session. NewToken creates a token with a fresh Guid and a
 * one-day expiry and records its Guid. IsValidToken accepts a token only if it is unexpired and
 * its Guid is still recorded, and ReleaseToken removes the Guid. EncodeTo and DecodeFrom convert a
 * token to and from its string form through an AESJson cipher created on first use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using WCRegModule;

using log4net;

namespace DorsaNo.Models
{
    internal class DMToken
    {
        /// <summary>
        /// Created on first use and then shared by every encode and decode.
        /// </summary>
        private static Lazy<GalreRix.AESJson> _lazy = new Lazy<GalreRix.AESJson>(()=>
        {
            return new GalreRix.AESJson()
            {
                Key = "KEY_PLACEHOLDER_",
                IV = new byte[]{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}
            };
        });

        private static GalreRix.AESJson cipher { get { return _lazy.Value; } }

        public string ApiKey { get; set; }

        public DateTime ExpiredTimeUTC { get; set; }

        public Guid Guid { get; set; }

        /// <summary>
        /// Each token gets a new Guid and expires one day after construction, in UTC.
        /// </summary>
        private DMToken()
        {
            this.Guid = System.Guid.NewGuid();
            this.ExpiredTimeUTC = DateTime.UtcNow.AddDays(1);
        }

        internal static DMToken NewToken(string apiKey)
        {
            var token = new DMToken();
            token.ApiKey = apiKey;
             
            // The session getter may return a new empty set, so the changed set is assigned back
            // to store it.
            var session = new DorsaNo.Sessions.ClientApiSession();
            var hashset = session.AccessTokenGuid;
            hashset.Add(token.Guid);
            session.AccessTokenGuid = hashset;
            return token;
        }

        internal static void ReleaseToken(DMToken token)
        {
            var session = new DorsaNo.Sessions.ClientApiSession();
            var hashset = session.AccessTokenGuid;
            hashset.Remove(token.Guid);
            session.AccessTokenGuid = hashset;

        }

        internal static bool IsValidToken(DMToken token)
        {
            if (token == null)
                return false;

            // A token whose expiry equals the current time is already invalid.
            if (token.ExpiredTimeUTC <= DateTime.UtcNow)
                return false;

            var session = new DorsaNo.Sessions.ClientApiSession();
            var hashset = session.AccessTokenGuid;
            if (!hashset.Contains(token.Guid))
                return false;
           
            return true;
        }

        public static string EncodeTo(DMToken token)
        {
            if (token == null)
            {
                throw new System.ArgumentNullException("Invalid token object.");
            }
            return cipher.EncodeTo<DMToken>(token);
        }

        /// <summary>
        /// Decoding does not check expiry or whether the Guid is recorded; IsValidToken does that.
        /// </summary>
        public static DMToken DecodeFrom(string str)
        {
            if (string.IsNullOrEmpty(str))
                throw new ArgumentException("Invalid token.");
            
            return cipher.DecodeFrom<DMToken>(str);
        }
    }
}
