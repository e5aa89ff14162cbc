/*
 * Stores one custom field value in a ContactField row. Slot value1 keeps the setting Guid as 32
 * hex digits ("N" format, no hyphens) and value13 keeps the text. QueryValues returns only the
 * text.
 */
using System;
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// The value of a custom field; CustomGuid names its WCCCustomFieldSetting.
    /// </summary>
    public class WCCustomField : Field
    {
        public Guid CustomGuid { get; set; }
        public string Value { get; set; }

        public WCCustomField() : base(WCCContactFieldType.CustomField)
        {
        }

        public WCCustomField(Models.ContactField field) : base(field)
        {
            Guid guid;
            // A value1 that is null or does not parse as a Guid gives Guid.Empty instead of
            // throwing.
            CustomGuid = Guid.TryParse(field.value1, out guid) ? guid : Guid.Empty;
            Value = field.value13;
        }

        protected override IEnumerable<string> QueryValues()
        {
            return new[] { Value };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value1 = CustomGuid.ToString("N");
            field.value13 = Value;
        }
    }
}
