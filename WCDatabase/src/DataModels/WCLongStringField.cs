/*
 * Keeps the note text in value13 of a ContactField row, the same slot WCCustomField uses for its
 * text. The text is the only value QueryValues returns.
 */
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A text without length limit (the note).
    /// </summary>
    public class WCLongStringField : Field
    {
        public string Value { get; set; }

        public WCLongStringField()
        {
        }

        /// <summary>
        /// WCContact builds its empty note with this constructor and the Note type.
        /// </summary>
        public WCLongStringField(WCCContactFieldType fieldType) : base(fieldType)
        {
        }

        public WCLongStringField(Models.ContactField field) : base(field)
        {
            // Reads back the slot FillContactField writes, so the text survives a round trip.
            Value = field.value13;
        }

        protected override IEnumerable<string> QueryValues()
        {
            return new[] { Value };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value13 = Value;
        }
    }
}
