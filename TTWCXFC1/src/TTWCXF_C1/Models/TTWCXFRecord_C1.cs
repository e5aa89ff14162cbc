/*
 * Holds one card in plain .NET types between the WCXF library record and the contact conversion.
 * The constructor creates every list empty, sets each enum to its Undefined member, leaves
 * Birthday and RecognizedTime null and Note empty, so converters can loop over any list without
 * null checks. Each new record gets a fresh UniqueID, and ReadOneRecord attaches the library
 * record it came from in OriginWcxf.
 */
using System;
using System.Collections.Generic;

namespace TTWCXF_C1.Models
{
    internal class TTWCXFRecord_C1
    {
        #region Properties
        public string UniqueID { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public DateTime? RecognizedTime { get; set; }
        public List<string> Groups { get; set; }
        /// <summary>
        /// Note
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// NickName, UnifiedBusinessNumber and Other values end up in the contact's Others list,
        /// each tagged with a fixed label for its kind.
        /// </summary>
        public List<string> NickName { get; set; }
        /// <summary>
        /// Position and Department are paired by index with Companies during contact conversion, so
        /// the nth position goes with the nth company.
        /// </summary>
        public List<string> Position { get; set; }
        public List<string> Department { get; set; }
        public List<string> Other { get; set; }
        /// <summary>
        /// Skype accounts are kept apart from IMs and become IM fields with a fixed skype service
        /// during conversion.
        /// </summary>
        public List<string> Skype { get; set; }
        public List<string> Children { get; set; }
        public List<string> Spouse { get; set; }

        /// <summary>
        /// tax id
        /// </summary>
        public List<string> UnifiedBusinessNumber { get; set; }
        /// <summary>
        /// Null means no birthday; only a non-null value creates a birthday field on the contact.
        /// </summary>
        public DateTime? Birthday { get; set; }
        public SexEnum Sex { get; set; }
        public BloodTypeEnum BloodType { get; set; }
        public EducationEnum Education { get; set; }
        public HoroscopeEnum Horoscope { get; set; }

        /// <summary>
        /// Original wcxf record.
        /// </summary>
        public Sollano.W7S.PPWcxfNetLib.PPWcxfRecord_V105 OriginWcxf { get; set; }

        /// <summary>
        /// ID photo
        /// </summary>
        public TTImageField IDPhoto { get; set; }
        /// <summary>
        /// business card front
        /// </summary>
        public TTImageField FrontCard { get; set; }

        /// <summary>
        /// business card rear
        /// </summary>
        public TTImageField RearCard { get; set; }

        public List<TTNameField> Names { get; set; }
        public List<TTCompanyField> Companies { get; set; }
        public List<TTStringField> Phones { get; set; }
        public List<TTStringField> Emails { get; set; }
        public List<TTStringField> Urls { get; set; }
        public List<TTAddressField> Addresses { get; set; }
        /// <summary>
        /// Each IM entry needs a Service matching an IMService constant to survive conversion; the
        /// others are dropped.
        /// </summary>
        public List<TTIMField> IMs { get; set; }
        public List<TTDateField> Dates { get; set; }
        #endregion

        #region Constructors
        public TTWCXFRecord_C1()
        {
            #region init data fields
            Names = new List<TTNameField>();
            Companies = new List<TTCompanyField>();
            Phones = new List<TTStringField>();
            Emails = new List<TTStringField>();
            Urls = new List<TTStringField>();
            Addresses = new List<TTAddressField>();
            IMs = new List<TTIMField>();
            Dates = new List<TTDateField>();
            #endregion

            #region init misclaneous
            Groups = new List<string>();
            NickName = new List<string>();
            Position = new List<string>();
            Department = new List<string>();
            Other = new List<string>();
            Skype = new List<string>();
            Children = new List<string>();
            Spouse = new List<string>();
            UnifiedBusinessNumber = new List<string>();
            Sex = SexEnum.Undefined;
            BloodType = BloodTypeEnum.Undefined;
            Horoscope = HoroscopeEnum.Undefined;
            Education = EducationEnum.Undefined;
            Birthday = null;
            RecognizedTime = null;
            Note = string.Empty;
            // Every new record starts with a fresh ID, including one built from a read card, until
            // a caller assigns another.
            UniqueID = NewUniqueID();
            OriginWcxf = null;
            #endregion
        }
        #endregion

        #region Class Utilitis
        public static string NewUniqueID()
        {
            // Format N writes the GUID as 32 hex digits with no hyphens, so the usual 8-4-4-4-12
            // groups run together.
            return WCUtilSDK.Helpers.SequentialGuid.NewGuid().ToString("N");
        }
        #endregion
    }
}
