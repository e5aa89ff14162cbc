/*
 * Stores a contact date in the DateValue column of a ContactField row. QueryValues returns it as a
 * yyyy-MM-dd string in the invariant culture, so the format never depends on the server's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    public class WCDateField : Field
    {
        public DateTime DateTime { get; set; }

        public WCDateField()
        {
        }

        public WCDateField(WCCContactFieldType fieldType) : base(fieldType)
        {
        }

        public WCDateField(Models.ContactField field) : base(field)
        {
            // A row without DateValue gives DateTime.MinValue, which FillContactField then writes
            // back as that value rather than null.
            DateTime = field.DateValue ?? DateTime.MinValue;
        }

        protected override IEnumerable<string> QueryValues()
        {
            return new[] { DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.DateValue = DateTime;
        }
    }
}
