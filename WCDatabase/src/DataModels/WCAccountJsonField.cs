using Newtonsoft.Json;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// The account's free settings, kept as JSON in its Json column.
    /// </summary>
    public class WCAccountJsonField
    {
        public static WCAccountJsonField Empty
        {
            get { return new WCAccountJsonField(); }
        }

        /// <summary>
        /// An empty or unreadable text gives the empty field.
        /// </summary>
        public static WCAccountJsonField DeserializedFrom(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return Empty;
            try
            {
                return JsonConvert.DeserializeObject<WCAccountJsonField>(json) ?? Empty;
            }
            catch (JsonException)
            {
                return Empty;
            }
        }

        public string SerializedTo()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
