/*
 * Maps a contact name to a ContactField row, with seven parts in value1 to value7: first, middle,
 * last, phonetic first, phonetic last, prefix and suffix. The row constructor and FillContactField
 * use the same slots, so a name survives a round trip unchanged.
 */
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    public class WCNameField : Field
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PhoneticFirstName { get; set; }
        public string PhoneticLastName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }

        public WCNameField() : base(WCCContactFieldType.Name)
        {
        }

        public WCNameField(Models.ContactField field) : base(field)
        {
            FirstName = field.value1;
            MiddleName = field.value2;
            LastName = field.value3;
            PhoneticFirstName = field.value4;
            PhoneticLastName = field.value5;
            Prefix = field.value6;
            Suffix = field.value7;
        }

        /// <summary>
        /// Returns eight strings, one more than the stored parts, with null for each unset part.
        /// String concatenation treats null as empty: LastName "Ab" and FirstName "Cd" give "AbCd",
        /// and with FirstName null the result is just "Ab".
        /// </summary>
        protected override IEnumerable<string> QueryValues()
        {
            // The last-first form without a space finds CJK names written as one word.
            return new[] { FirstName, MiddleName, LastName, LastName + FirstName, PhoneticFirstName, PhoneticLastName, Prefix, Suffix };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value1 = FirstName;
            field.value2 = MiddleName;
            field.value3 = LastName;
            field.value4 = PhoneticFirstName;
            field.value5 = PhoneticLastName;
            field.value6 = Prefix;
            field.value7 = Suffix;
        }
    }
}
