/*
 * Maps a contact's company entry to and from a Models.ContactField row. Slots value1 to value4
 * hold the name, phonetic name, department and job title, in that order both ways. The base class
 * gets the Company type, or the row when read back.
 */
using System.Collections.Generic;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    public class WCCompanyField : Field
    {
        public string Name { get; set; }
        public string PhoneticName { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }

        public WCCompanyField() : base(WCCContactFieldType.Company)
        {
        }

        /// <summary>
        /// Reads the four slots in the same order FillContactField writes them, so a round trip
        /// keeps every value.
        /// </summary>
        public WCCompanyField(Models.ContactField field) : base(field)
        {
            Name = field.value1;
            PhoneticName = field.value2;
            Department = field.value3;
            JobTitle = field.value4;
        }

        /// <summary>
        /// All four strings are returned, unset ones as null, so department and job title are
        /// offered as well as the name.
        /// </summary>
        protected override IEnumerable<string> QueryValues()
        {
            return new[] { Name, PhoneticName, Department, JobTitle };
        }

        protected override void FillContactField(Models.ContactField field)
        {
            field.value1 = Name;
            field.value2 = PhoneticName;
            field.value3 = Department;
            field.value4 = JobTitle;
        }
    }
}
