/*
 * Plain data holders for name, company, phone, e-mail, URL, address, instant-messaging and date
 * values, with most of them grouped by labels such as work, home and other. None of the classes
 * has a method. Their constructors do nothing beyond the field initializers, so string fields
 * start null, int fields start zero, and every list or nested holder already exists. The nesting
 * runs two levels deep: PPWcxf_Field_Address holds lists of PPWcxf_Field_AddressL3,
 * PPWcxf_Field_IM_104 holds one PPWcxf_Field_IML3 per label, and PPWcxf_Field_Date holds lists of
 * PPWcxf_Field_DateType.
 */
using System.Collections.Generic;

namespace Sollano.W7S.PPWcxfNetLib
{
    /// <summary>
    /// A date and time split into its parts; all zero means unset.
    /// </summary>
    public class PPWcxf_Field_DateType
    {
        /// <summary>
        /// Each part is a plain int that the class does not check, so its range is whatever the
        /// code filling it stores.
        /// </summary>
        public int m_Year;
        public int m_Month;
        public int m_Day;
        public int m_Hour;
        public int m_Minute;
        public int m_Second;
        /// <summary>
        /// Leaves all six parts at zero, which is the unset value.
        /// </summary>
        public PPWcxf_Field_DateType()
        {
        }
    }

    /// <summary>
    /// Each part is a separate string that starts null; nothing links m_Name_Full to the other
    /// parts, so either can be set without the other.
    /// </summary>
    public class PPWcxf_Field_Name
    {
        public string m_Name_Full;
        public string m_Name_First;
        public string m_Name_Middle;
        public string m_Name_Last;
        /// <summary>
        /// The phonetic forms mirror the four plain parts above and are set on their own.
        /// </summary>
        public string m_Name_PhoneticFull;
        public string m_Name_PhoneticFirst;
        public string m_Name_PhoneticMiddle;
        public string m_Name_PhoneticLast;
        public string m_Name_Prefix;
        public string m_Name_Suffix;
        public PPWcxf_Field_Name()
        {
        }
    }

    /// <summary>
    /// Both strings start null until set.
    /// </summary>
    public class PPWcxf_Field_Company
    {
        public string m_Company_Name;
        public string m_Company_Phonetic;
        public PPWcxf_Field_Company()
        {
        }
    }

    /// <summary>
    /// Phone numbers by label; every list starts empty, never null.
    /// </summary>
    public class PPWcxf_Field_Phone
    {
        /// <summary>
        /// Each label is a list, so one label can carry several numbers, e.g. two work numbers are
        /// two entries in m_Phone_Work.
        /// </summary>
        public List<string> m_Phone_Work = new List<string>();
        public List<string> m_Phone_Home = new List<string>();
        public List<string> m_Phone_Other = new List<string>();
        public List<string> m_Phone_WorkFax = new List<string>();
        public List<string> m_Phone_HomeFax = new List<string>();
        public List<string> m_Phone_OtherFax = new List<string>();
        public List<string> m_Phone_GoogleVoice = new List<string>();
        public List<string> m_Phone_iPhone = new List<string>();
        public List<string> m_Phone_Main = new List<string>();
        public List<string> m_Phone_Mobile = new List<string>();
        public List<string> m_Phone_Pager = new List<string>();
        public List<string> m_Phone_Primary = new List<string>();
        public PPWcxf_Field_Phone()
        {
        }
    }

    /// <summary>
    /// Each of the three labels starts as an empty list and may hold several addresses.
    /// </summary>
    public class PPWcxf_Field_Email
    {
        public List<string> m_Work = new List<string>();
        public List<string> m_Home = new List<string>();
        public List<string> m_Other = new List<string>();
        public PPWcxf_Field_Email()
        {
        }
    }

    /// <summary>
    /// Ten labelled lists, each created empty with the object.
    /// </summary>
    public class PPWcxf_Field_URL
    {
        public List<string> m_Work = new List<string>();
        public List<string> m_Home = new List<string>();
        public List<string> m_Other = new List<string>();
        public List<string> m_Facebook = new List<string>();
        public List<string> m_Blog = new List<string>();
        public List<string> m_HomePage = new List<string>();
        public List<string> m_LinkedIn = new List<string>();
        public List<string> m_Plurk = new List<string>();
        public List<string> m_Profile = new List<string>();
        public List<string> m_Twitter = new List<string>();
        public PPWcxf_Field_URL()
        {
        }
    }

    /// <summary>
    /// One address; m_Format is the address format, 0 (none) to 10.
    /// </summary>
    public class PPWcxf_Field_AddressL3
    {
        public string m_City;
        public string m_Street;
        public string m_State;
        public string m_Country;
        public string m_CountryCode;
        public string m_ZIP;
        public string m_GPS;
        /// <summary>
        /// Starts at 0, so a new address has no format until one is set.
        /// </summary>
        public int m_Format;
        public PPWcxf_Field_AddressL3()
        {
        }
    }

    /// <summary>
    /// Holds whole address objects per label; a label with no address has zero entries, not null.
    /// </summary>
    public class PPWcxf_Field_Address
    {
        public List<PPWcxf_Field_AddressL3> m_Work = new List<PPWcxf_Field_AddressL3>();
        public List<PPWcxf_Field_AddressL3> m_Home = new List<PPWcxf_Field_AddressL3>();
        public List<PPWcxf_Field_AddressL3> m_Other = new List<PPWcxf_Field_AddressL3>();
        public PPWcxf_Field_Address()
        {
        }
    }

    /// <summary>
    /// Instant-messaging user names of one label, by service.
    /// </summary>
    public class PPWcxf_Field_IML3
    {
        /// <summary>
        /// One list per service, so a label can hold several user names on the same service.
        /// </summary>
        public List<string> m_AIM = new List<string>();
        public List<string> m_YahooMessenger = new List<string>();
        public List<string> m_MSN = new List<string>();
        public List<string> m_ICQ = new List<string>();
        public List<string> m_Jabber = new List<string>();
        public List<string> m_QQ = new List<string>();
        public List<string> m_GoogleTalk = new List<string>();
        public PPWcxf_Field_IML3()
        {
        }
    }

    /// <summary>
    /// Instant-messaging entries of format version 104 and later: one set per label, not lists.
    /// </summary>
    public class PPWcxf_Field_IM_104
    {
        /// <summary>
        /// Each label's set is created with the object, so m_Home.m_QQ, for example, can be added
        /// to without a null check.
        /// </summary>
        public PPWcxf_Field_IML3 m_Work = new PPWcxf_Field_IML3();
        public PPWcxf_Field_IML3 m_Home = new PPWcxf_Field_IML3();
        public PPWcxf_Field_IML3 m_Other = new PPWcxf_Field_IML3();
        public PPWcxf_Field_IM_104()
        {
        }
    }

    /// <summary>
    /// An entry whose parts are all zero counts as unset.
    /// </summary>
    public class PPWcxf_Field_Date
    {
        public List<PPWcxf_Field_DateType> m_Anniversary = new List<PPWcxf_Field_DateType>();
        public List<PPWcxf_Field_DateType> m_Other = new List<PPWcxf_Field_DateType>();
        public PPWcxf_Field_Date()
        {
        }
    }
}
