using System;
using System.Web;      // to access HttpContext object
using WCUtilSDK.Web;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace WorldCardCloud.Sessions
{
    /// <summary>
    /// Session store that keeps every value as a JSON string in the ASP.NET session, so stored
    /// values are copies and must be written back to persist changes.
    /// </summary>
    public class SessionStore : BaseSession
    {
        private void VERIFY_SESSION()
        {
            // Throw exception the session object does NOT exsit
            if(HttpContext.Current == null || HttpContext.Current.Session == null)
                throw new ArgumentNullException("Session doesn't work.");
        }

        // Stores an objec with the given key
        public override void Set<T>(string key, T value)
        {
            // Serializing means a null value is stored as the JSON text "null", which Get turns
            // back into null or the default.
            string jsonValue = JsonConvert.SerializeObject(value);

            // Needs a live HttpContext with session state; outside a request this throws a
            // NullReferenceException.
            HttpContext.Current.Session[key] = jsonValue;
        }

        // Retrieves an stored object. Returns null if not exist.
        public override T Get<T>(string key)
        {
            // Acess JSON object decode and store
            string jsonValue = HttpContext.Current.Session[key] as string;

            // A missing key or a non-string entry gives default(T), for example null for a
            // reference type or 0 for int.
            if(string.IsNullOrEmpty(jsonValue))
                return default(T);

            return JsonConvert.DeserializeObject<T>(jsonValue);
        }

        protected string KeyForProperty(string propertyName)
        {
            // The full type name keeps keys from different session subclasses apart even when
            // property names match.
            string typeName = this.GetType().FullName;

            // For a property "Data" on a type "A.B" the key is "SK_A.B_DATA"; comparison is
            // upper-cased, so names differing only in case share a key.
            return "SK_" + typeName.ToUpperInvariant() + "_" + propertyName.ToUpperInvariant();
        }

        /// <summary>
        /// The key comes from the calling member's name, so renaming a property changes its key and
        /// loses earlier stored values.
        /// </summary>
        protected void SetValue<T>(T obj, [CallerMemberName] string propertyName = "")
        {

            string key = KeyForProperty(propertyName);

            // Serialize the object and store it in a string
            string jsonValue = JsonConvert.SerializeObject(obj);

            // Store the string in the session object
            HttpContext.Current.Session[key] = jsonValue;
        }

        /// <summary>
        /// Must be called from the same property as SetValue, because the caller's name picks the
        /// key.
        /// </summary>
        protected T GetValue<T>([CallerMemberName] string propertyName = "")
        {
            string key = KeyForProperty(propertyName);

            // Acess JSON object decode and store
            string jsonValue = HttpContext.Current.Session[key] as string;

            if (string.IsNullOrEmpty(jsonValue))
                return default(T);

            return JsonConvert.DeserializeObject<T>(jsonValue);
        }

    }
}
