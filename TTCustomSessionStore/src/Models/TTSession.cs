using System.Collections.Generic;
using Newtonsoft.Json;

namespace TTCustomSessionStore.Models
{
    /// <summary>
    /// The values of one session by key, kept as JSON; the keys changed since loading are written
    /// back by TTSessionStore.SaveChanges.
    /// </summary>
    public class TTSession
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        internal readonly HashSet<string> ChangedKeys = new HashSet<string>();

        /// <summary>The stored value, or the type's default when the key is not set.</summary>
        public T Load<T>(string key)
        {
            string json;
            if (!Values.TryGetValue(key, out json) || json == null) return default(T);
            return JsonConvert.DeserializeObject<T>(json);
        }

        public void Save<T>(string key, T value)
        {
            Values[key] = JsonConvert.SerializeObject(value);
            ChangedKeys.Add(key);
        }

        public bool IsExistKey(string key)
        {
            return Values.ContainsKey(key);
        }

        internal void Remove(string key)
        {
            if (Values.Remove(key)) ChangedKeys.Add(key);
        }

        internal void RemoveAll()
        {
            foreach (var key in new List<string>(Values.Keys)) Remove(key);
        }
    }
}
