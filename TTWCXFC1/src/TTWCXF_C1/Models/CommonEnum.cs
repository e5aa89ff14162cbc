/*
 * Defines the value sets a card record uses: enums for blood type, education, address format,
 * horoscope and sex, each with a zero member (Undefined, or None for address format) that a new
 * record starts with, plus string constants for contact labels and IM services in the _$<name>$_
 * form. The Label and IMService constants are the keys that TTWCXFextension looks up when it
 * converts a record to a contact.
 */
using System;

namespace TTWCXF_C1.Models
{
    public enum BloodTypeEnum
    {
        Undefined = 0,
        A = 1,
        B = 2,
        AB = 3,
        O = 4,
    }
    public enum EducationEnum
    {
        Undefined = 0,
        PrimarySchool = 1,
        JuniorSchool = 2,
        SeniorSchool = 3,
        College = 4,
        University = 5,
        Master = 6,
        Doctor = 7
    }
    /// <summary>
    /// Values 0 to 10 are mapped by name onto WCCAddressFormatType during conversion; any other
    /// integer cast to this type converts to None.
    /// </summary>
    public enum AddressFormatEnum
    {
        None = 0,
        ChinaHongKong = 1,
        English = 2,
        Europe = 3,
        Japan = 4,
        TaiwanKorea = 5,
        Singapore = 6,
        India = 7,
        Canada = 8,
        Russia = 9,
        Hungary = 10,
    }
    public enum HoroscopeEnum
    {
        Undefined = 0,
        AQUARIUS = 1,
        PIECES = 2,
        ARIES = 3,
        TAURUS = 4,
        GEMINI = 5,
        CANCER = 6,
        LEO = 7,
        VIRGO = 8,
        LIBRA = 9,
        SCORPIO = 10,
        SAGITTARIUS = 11,
        CAPRICORN = 12,
    }
    public enum SexEnum
    {
        Undefined = 0,
        Male = 1,
        Female = 2,
    }
    /// <summary>
    /// Labels for phones, emails, URLs, addresses and dates; a string not among these constants
    /// converts to the other label, and some constants convert to a different spelling, e.g.
    /// Primary becomes _$&lt;main&gt;$_.
    /// </summary>
    public static class Label
    {
        public const string Work = "_$<work>$_";
        public const string Home = "_$<home>$_";
        public const string Other = "_$<other>$_";
        public const string Mobile = "_$<mobile>$_";
        public const string Main = "_$<main>$_";
        public const string Primary = "_$<primary>$_";
        /// <summary>
        /// Property to Store GoogleVoice Label Type
        /// </summary>
        public const string GoogleVoice = "_$<google_voice>$_";
        /// <summary>
        /// Property to Store iPhone Label Type
        /// </summary>
        public const string iPhone = "_$<iphone>$_";
        /// <summary>
        /// Property to Store Pager Label Type
        /// </summary>
        public const string Pager = "_$<pager>$_";
        /// <summary>
        /// Property to Store WorkFax Label Type
        /// </summary>
        public const string WorkFax = "_$<work_fax>$_";
        /// <summary>
        /// Property to Store HomeFax Label Type
        /// </summary>
        public const string HomeFax = "_$<home_fax>$_";
        /// <summary>
        /// Property to Store OtherFax Label Type
        /// </summary>
        public const string OtherFax = "_$<other_fax>$_";
        public const string Anniversary = "_$<anniversary>$_";
        public const string HomePage = "_$<home_page>$_";
        public const string Facebook = "_$<facebook>$_";
        public const string Twitter = "_$<twitter>$_";
        public const string Plurk = "_$<plurk>$_";
        public const string LinkedIn = "_$<linkedIn>$_";
        public const string Profile = "_$<profile>$_";
        public const string Blog = "_$<blog>$_";
    }
    /// <summary>
    /// Constant of Instant Message Service Type
    /// </summary>
    public static class IMService
    {
        /// <summary>
        /// Only these seven services are recognized during conversion; IM entries with any other
        /// service string are logged and dropped.
        /// </summary>
        public const string AIM = "_$<aim>$_";
        public const string YahooMesenger = "_$<yahoo_messenger>$_";
        public const string MSN = "_$<msn>$_";
        public const string ICQ = "_$<icq>$_";
        public const string Jabber = "_$<jabber>$_";
        public const string QQ = "_$<qq>$_";
        public const string GoogleTalk = "_$<google_talk>$_";
    }
}
