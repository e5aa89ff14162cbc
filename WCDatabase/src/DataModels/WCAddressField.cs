/*
 * Maps an address between its properties and a ContactField row. Text parts go to value1 through
 * value7, and the format and language enums go to value14 and value15 as ints; the constructor
 * reads them back the same way. Only street, city, state, ZIP and country feed the search text.
 * FieldTrimSpecialChars cleans the six text parts other than GPS.
 */
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    public class WCAddressField : Field
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZIP { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string GPS { get; set; }
        public WCCAddressFormatType FormatType { get; set; }
        public WCCLanguageCode LangCode { get; set; }

        // Characters that break the address library's line handling.
        private static readonly char[] SpecialChars = { '\r', '\n', '\t', '\0' };

        public WCAddressField() : base(WCCContactFieldType.Address)
        {
        }

        public WCAddressField(Models.ContactField field) : base(field)
        {
            Street = field.value1;
            City = field.value2;
            State = field.value3;
            ZIP = field.value4;
            Country = field.value5;
            CountryCode = field.value6;
            GPS = field.value7;
            // A plain cast: a stored number with no named enum member is kept as that number.
            FormatType = (WCCAddressFormatType)field.value14;
            LangCode = (WCCLanguageCode)field.value15;
        }

        /// <summary>
        /// Trims the parts and turns line breaks, tabs and NULs inside them into spaces.
        /// </summary>
        public void FieldTrimSpecialChars()
        {
            Street = Trim(Street);
            City = Trim(City);
            State = Trim(State);
            ZIP = Trim(ZIP);
            Country = Trim(Country);
            CountryCode = Trim(CountryCode);
        }

        private static string Trim(string value)
        {
            if (value == null)
                return null;
            // Each listed character becomes a space before trimming, so a tab, "Main St", CR and
            // LF turn into " Main St  " and then "Main St".
            foreach (char c in SpecialChars)
            {
                value = value.Replace(c, ' ');
            }
            return value.Trim();
        }

        /// <summary>
        /// CountryCode and GPS are left out of the search text. GetQueryString drops null or empty
        /// parts, so a field with only a city gives "Paris;".
        /// </summary>
        protected override IEnumerable<string> QueryValues()
        {
            return new[] { Street, City, State, ZIP, Country };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value1 = Street;
            field.value2 = City;
            field.value3 = State;
            field.value4 = ZIP;
            field.value5 = Country;
            field.value6 = CountryCode;
            field.value7 = GPS;
            field.value14 = (int)FormatType;
            field.value15 = (int)LangCode;
        }
    }
}
