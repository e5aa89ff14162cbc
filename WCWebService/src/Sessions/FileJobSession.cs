/*
 * Keeps file job data in the session under a key made from "FileJobToken_" and the caller's token
 * string. The caller chooses the payload type, so GetFileJobInfo must ask for the same type T that
 * SetFileJobInfo stored. ClearToken removes the entry.
 */
using System.Web;
using WCWebService.Models;
using WCWebService.Models.Contact;

namespace WCWebService.Sessions
{
    public class FileJobSession : Session, ISession
    {
        public FileJobSession() : base() { }

        public FileJobSession(string apiKey) : base(apiKey) { }

        public FileJobSession(ISession obj) : base(obj) { }

        /// <summary>
        /// The token is appended unchanged, so tokens that differ only in case produce different
        /// keys.
        /// </summary>
        string GetKey(string token)
        {
            return "FileJobToken_" + token;
        }

        public bool IsCachedToken(string token)
        {
            var key = GetKey(token);
            return ContainsKey(key);
        }

        public void SetFileJobInfo<T>(string token, T jobInfo)
        {
            var key = GetKey(token);
            Set<T>(key, jobInfo);
        }

        public T GetFileJobInfo<T>(string token)
        {
            var key = GetKey(token);
            return Get<T>(key);
        }

        public void ClearToken(string token)
        {
            var key = GetKey(token);
            Remove(key);
        }
    }
}
