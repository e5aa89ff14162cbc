using System;
using System.Globalization;

namespace DorsaNo.Models
{
    /// <summary>
    /// A guid as text, e.g. "0f8fad5b-d9cb-469f-a165-70867728950e".
    /// </summary>
    public class WSGuid
    {
        public string Value { get; set; }

        public WSGuid() { }

        public WSGuid(Guid guid)
        {
            Value = guid.ToString();
        }

        /// <summary>
        /// Throws when Value is no guid.
        /// </summary>
        public Guid ToGuid()
        {
            return Guid.Parse(Value);
        }
    }

    /// <summary>
    /// A date and time as text, e.g. "2015-02-05T08:30:00.0000000" (UTC).
    /// </summary>
    public class WSDateTime
    {
        private const string Format = "yyyy-MM-dd'T'HH:mm:ss.fffffff";

        public string Value { get; set; }

        public WSDateTime() { }

        public WSDateTime(DateTime dateTime)
        {
            Value = dateTime.ToString(Format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time as UTC; throws when Value is no date and time.
        /// </summary>
        public DateTime ToDateTime()
        {
            return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }

    /// <summary>
    /// An access token, obtained with an API key.
    /// </summary>
    public class WSToken
    {
        public string Value { get; set; }

        public WSToken() { }

        public WSToken(string value)
        {
            Value = value;
        }

        public bool IsValidParameter()
        {
            return !string.IsNullOrEmpty(Value);
        }
    }
}
