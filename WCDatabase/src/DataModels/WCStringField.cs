/*
 * Keeps a one-line value in value1 of a ContactField row. When WCContact builds rows,
 * ToContactFieldList passes the type of the list the field sits in.
 */
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A one-line value: phone, email, url or other.
    /// </summary>
    public class WCStringField : Field
    {
        public string Value { get; set; }

        public WCStringField()
        {
        }

        public WCStringField(WCCContactFieldType fieldType) : base(fieldType)
        {
        }

        /// <summary>
        /// Reads value1 back into Value, the slot FillContactField writes.
        /// </summary>
        public WCStringField(Models.ContactField field) : base(field)
        {
            Value = field.value1;
        }

        protected override IEnumerable<string> QueryValues()
        {
            return new[] { Value };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value1 = Value;
        }
    }
}
