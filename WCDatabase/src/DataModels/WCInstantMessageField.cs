/*
 * Keeps an instant messaging entry in a ContactField row, with the user in value1 and the service
 * in value2.
 */
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    public class WCInstantMessageField : Field
    {
        public string User { get; set; }
        public string Service { get; set; }

        public WCInstantMessageField() : base(WCCContactFieldType.InstantMessage)
        {
        }

        public WCInstantMessageField(Models.ContactField field) : base(field)
        {
            User = field.value1;
            Service = field.value2;
        }

        protected override IEnumerable<string> QueryValues()
        {
            // Only the user name is returned; the service name is not offered.
            return new[] { User };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value1 = User;
            field.value2 = Service;
        }
    }
}
