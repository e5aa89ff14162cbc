/*
 * Converts contact records in both directions between PPWcxfRecord_V105, which keeps each kind of
 * multi-valued field in a fixed list per category, and TTWCXFRecord_C1, which keeps them as flat
 * lists of items tagged with label strings such as "_$<work>$_". ToWCXFRecord and ToPPWcxfRecord
 * are the two entry points. Each copies scalar fields, hands each group of fields to a private
 * helper, and copies images last. The label strings are the vocabulary both sides share: helpers
 * going one way map labels to target lists and route items by label, and helpers going the other
 * way walk a label-and-list table and tag each value. Unknown labels and enum strings are reported
 * through one shared log4net logger and replaced by a default or dropped.
 */
using Newtonsoft.Json;
using Sollano.W7S.PPWcxfNetLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TTWCXF_C1.Models;

namespace TTWCXF_C1.Extensions
{

    /// <summary>
    /// Holds only static members. The public extension methods work on the date and record types;
    /// the private helpers serve the two record conversions.
    /// </summary>
    static class PPWcxfDateTypeExtension
    {
        /// <summary>
        /// One logger for the class, named after this type. Every conversion helper writes its
        /// rejected-input errors here.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private const string StrNull = "<null>";
        /// <summary>
        /// Returns true for null, or when year, month, day, hour, minute and second are all zero.
        /// ToWCXFRecord and ToTTDateFields use it to leave such dates out. A value with day 1 and
        /// all time parts zero is not empty.
        /// </summary>
        public static bool IsNullOrEmpty(this PPWcxf_Field_DateType src)
        {
            if (src == null) return true;

            var rtnVal =
                src.m_Year == 0 &&
                src.m_Month == 0 &&
                src.m_Day == 0 &&
                src.m_Hour == 0 &&
                src.m_Minute == 0 &&
                src.m_Second == 0;
            return rtnVal;
        }
        /// <summary>
        /// Turns the component fields into a DateTime. Only the date parts are clamped; see the
        /// next lines.
        /// </summary>
        public static DateTime ToDateTime(this PPWcxf_Field_DateType src)
        {
            var dtMin = DateTime.MinValue;
            // DateTime.MinValue has year, month and day all equal to 1, so Math.Max lifts zero or
            // negative parts to 1. For example, year 0, month 5, day 0 becomes year 1, month 5,
            // day 1, and an all-zero value becomes the date of DateTime.MinValue instead of
            // throwing.
            var y = Math.Max(src.m_Year, dtMin.Year);
            var m = Math.Max(src.m_Month, dtMin.Month);
            var d = Math.Max(src.m_Day, dtMin.Day);

            // Hour, minute and second are passed unchanged. Out-of-range values, or an impossible
            // day such as 30 in month 2, make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            var rtnVal = new DateTime(y, m, d, src.m_Hour, src.m_Minute, src.m_Second);
            return rtnVal;
        }
        /// <summary>
        /// Copies the six whole components. Fractions of a second and the DateTime Kind are not
        /// carried over, so 5:06:07.890 becomes 5:06:07.
        /// </summary>
        public static PPWcxf_Field_DateType ToPPWcxfDateType(this DateTime src)
        {
            var rtnVal = new PPWcxf_Field_DateType
            {
                m_Year = src.Year,
                m_Month = src.Month,
                m_Day = src.Day,
                m_Hour = src.Hour,
                m_Minute = src.Minute,
                m_Second = src.Second
            };
            return rtnVal;
        }
        /// <summary>
        /// Builds the flat record from the version-105 record. Collections are filled by appending
        /// to the lists already present on the new record, so each helper below adds to them rather
        /// than replacing them.
        /// </summary>
        public static TTWCXFRecord_C1 ToWCXFRecord(this PPWcxfRecord_V105 src)
        {
            var rtnVal = new TTWCXFRecord_C1();
            rtnVal.UniqueID = src.m_UniqueID;
            // Created and modified times are always converted, so an all-zero value arrives as the
            // date of DateTime.MinValue.
            rtnVal.CreatedTime = src.m_CreateTime.ToDateTime();
            rtnVal.ModifiedTime = src.m_ModifiedTime.ToDateTime();

            // An empty recognized time or birthday is skipped, so the property keeps whatever
            // value the new record starts with instead of becoming DateTime.MinValue.
            if (!src.m_RecognizedTime.IsNullOrEmpty()) rtnVal.RecognizedTime = src.m_RecognizedTime.ToDateTime();
            if (!src.m_Birthday.IsNullOrEmpty()) rtnVal.Birthday = src.m_Birthday.ToDateTime();

            // Names and companies go through per-item converters. Phones, e-mails and URLs all
            // become TTStringField lists; the ToTTStringFields overload is chosen by the source
            // field type.
            ConvertList(rtnVal.Names, src.m_Name, (x => x.ConvertToTTName()));
            ConvertList(rtnVal.Companies, src.m_Company, (x => x.ConvertToTTCompany()));
            ToTTStringFields(rtnVal.Phones, src.m_Phone);
            ToTTStringFields(rtnVal.Emails, src.m_Email);
            ToTTStringFields(rtnVal.Urls, src.m_URL);
            ToTTAddress(rtnVal.Addresses, src.m_Address);
            ToTTIMFields(rtnVal.IMs, src.m_IM);
            ToTTDateFields(rtnVal.Dates, src.m_Date);

            // Plain string lists are copied item by item with an identity converter. A null or
            // empty source list leaves the destination list as it was.
            ConvertList(rtnVal.Groups, src.m_GroupList, s => s);
            ConvertList(rtnVal.NickName, src.m_NickNameList, s => s);
            ConvertList(rtnVal.Position, src.m_PositionList, s => s);
            ConvertList(rtnVal.Department, src.m_DepartmentList, s => s);
            ConvertList(rtnVal.Other, src.m_OtherList, s => s);
            ConvertList(rtnVal.Skype, src.m_SkypeList, s => s);
            ConvertList(rtnVal.Children, src.m_ChildrenList, s => s);
            ConvertList(rtnVal.Spouse, src.m_SpouseList, s => s);
            ConvertList(rtnVal.UnifiedBusinessNumber, src.m_UnifiedBusinessNumberList, s => s);

            // Null or empty strings become Undefined silently. Unrecognised strings are logged,
            // then also become Undefined.
            rtnVal.Sex = src.m_Sex.ToSexEnum();
            rtnVal.BloodType = src.m_BloodType.ToBloodTypeEnum();
            rtnVal.Horoscope = src.m_Horoscope.ToHoroscopeEnum();
            rtnVal.Education = src.m_Education.ToEducationEnum();

            rtnVal.Note = src.m_Note;

            // Only images whose byte data is non-null are carried over.
            ProcessImageFields(rtnVal, src);

            return rtnVal;
        }
        /// <summary>
        /// Builds the version-105 record from the flat one. Labelled items whose label has no place
        /// in the target layout are dropped. Most helpers log these; addresses are dropped without
        /// a log entry. A round trip therefore keeps only items with known labels.
        /// </summary>
        public static PPWcxfRecord_V105 ToPPWcxfRecord(this TTWCXFRecord_C1 src)
        {
            var rtnVal = new PPWcxfRecord_V105();
            rtnVal.m_UniqueID = src.UniqueID;
            rtnVal.m_CreateTime = src.CreatedTime.ToPPWcxfDateType();
            rtnVal.m_ModifiedTime = src.ModifiedTime.ToPPWcxfDateType();

            // RecognizedTime and Birthday are nullable here. When they have no value, the target
            // fields keep the defaults of the new record.
            if (src.RecognizedTime != null) rtnVal.m_RecognizedTime = src.RecognizedTime.Value.ToPPWcxfDateType();
            if (src.Birthday != null) rtnVal.m_Birthday = src.Birthday.Value.ToPPWcxfDateType();

            ConvertList(rtnVal.m_Name, src.Names, (s => s.ConvertToPPName()));
            ConvertList(rtnVal.m_Company, src.Companies, (s => s.ConvertToPPCompany()));
            // Phones, e-mails and URLs each need their own helper, because each target type has a
            // different set of label lists.
            ToPPPhoneField(rtnVal.m_Phone, src.Phones);
            ToPPEmailField(rtnVal.m_Email, src.Emails);
            ToPPURLField(rtnVal.m_URL, src.Urls);
            ToPPAddress(rtnVal.m_Address, src.Addresses);
            ToPPIMFields(rtnVal.m_IM, src.IMs);
            ToPPDateFields(rtnVal.m_Date, src.Dates);

            ConvertList(rtnVal.m_GroupList, src.Groups, s => s);
            ConvertList(rtnVal.m_NickNameList, src.NickName, s => s);
            ConvertList(rtnVal.m_PositionList, src.Position, s => s);
            ConvertList(rtnVal.m_DepartmentList, src.Department, s => s);
            ConvertList(rtnVal.m_OtherList, src.Other, s => s);
            ConvertList(rtnVal.m_SkypeList, src.Skype, s => s);
            ConvertList(rtnVal.m_ChildrenList, src.Children, s => s);
            ConvertList(rtnVal.m_SpouseList, src.Spouse, s => s);
            ConvertList(rtnVal.m_UnifiedBusinessNumberList, src.UnifiedBusinessNumber, s => s);

            // Undefined or unknown enum values become empty strings, and each one is logged as an
            // error.
            rtnVal.m_Sex = src.Sex.ToSexString();
            rtnVal.m_BloodType = src.BloodType.ToBloodTypeString();
            rtnVal.m_Horoscope = src.Horoscope.ToHoroscopeString();
            rtnVal.m_Education = src.Education.ToEducationString();

            rtnVal.m_Note = src.Note;

            ProcessImageFields(rtnVal, src);

            return rtnVal;
        }
        /// <summary>
        /// Appends converted items to dest in source order, without clearing dest first, and keeps
        /// duplicates. A null or empty source returns at once, so dest is not touched in that case.
        /// When the source has items, dest must be a usable list.
        /// </summary>
        private static void ConvertList<TSrc, TDest>(IList<TDest> dest, IList<TSrc> src, Func<TSrc, TDest> converter)
        {
            if (src == null ||
                src.Any() == false)
                return;

            foreach (var itm in src)
            {
                var cvrtdItm = converter(itm);
                dest.Add(cvrtdItm);
            }
        }
        /// <summary>
        /// Field-for-field copy of all ten name parts. ConvertToTTName is its exact inverse.
        /// </summary>
        private static PPWcxf_Field_Name ConvertToPPName(this TTNameField src)
            => new PPWcxf_Field_Name
            {
                m_Name_Full = src.Full,
                m_Name_First = src.First,
                m_Name_Middle = src.Middle,
                m_Name_Last = src.Last,
                m_Name_PhoneticFull = src.PhoneticFull,
                m_Name_PhoneticFirst = src.PhoneticFirst,
                m_Name_PhoneticMiddle = src.PhoneticMiddle,
                m_Name_PhoneticLast = src.PhoneticLast,
                m_Name_Prefix = src.Prefix,
                m_Name_Suffix = src.Suffix
            };
        private static TTNameField ConvertToTTName(this PPWcxf_Field_Name src)
            => new TTNameField
            {
                Full = src.m_Name_Full,
                First = src.m_Name_First,
                Middle = src.m_Name_Middle,
                Last = src.m_Name_Last,
                PhoneticFull = src.m_Name_PhoneticFull,
                PhoneticFirst = src.m_Name_PhoneticFirst,
                PhoneticLast = src.m_Name_PhoneticLast,
                PhoneticMiddle = src.m_Name_PhoneticMiddle,
                Prefix = src.m_Name_Prefix,
                Suffix = src.m_Name_Suffix
            };
        /// <summary>
        /// Copies the company name and its phonetic form. ConvertToPPCompany reverses it.
        /// </summary>
        private static TTCompanyField ConvertToTTCompany(this PPWcxf_Field_Company src)
            => new TTCompanyField
            {
                Name = src.m_Company_Name,
                PhoneticName = src.m_Company_Phonetic,
            };
        private static PPWcxf_Field_Company ConvertToPPCompany(this TTCompanyField src)
            => new PPWcxf_Field_Company
            {
                m_Company_Name = src.Name,
                m_Company_Phonetic = src.PhoneticName
            };

        /// <summary>
        /// Routes each flat URL item into the target list whose key matches its label exactly, case
        /// included, as in "_$&lt;linkedIn&gt;$_". The dictionary values are the destination's own
        /// lists, so adding to them fills dest directly.
        /// </summary>
        private static void ToPPURLField(PPWcxf_Field_URL dest, List<TTStringField> src)
        {
            var dict = new Dictionary<string, List<string>>
            {
                {"_$<work>$_", dest.m_Work},
                {"_$<home>$_", dest.m_Home},
                {"_$<other>$_", dest.m_Other},
                {"_$<facebook>$_", dest.m_Facebook},
                {"_$<blog>$_", dest.m_Blog},
                {"_$<home_page>$_", dest.m_HomePage},
                {"_$<linkedIn>$_", dest.m_LinkedIn},
                {"_$<plurk>$_", dest.m_Plurk},
                {"_$<profile>$_", dest.m_Profile},
                {"_$<twitter>$_", dest.m_Twitter}
            };

            // A Label of "_$<blog>$_" with Value "x" is appended to dest.m_Blog. A Label of
            // "_$<Blog>$_", a null label, or an empty value misses the check and is only logged.
            foreach (var itm in src)
            {
                if (itm.Label != null &&
                    dict.ContainsKey(itm.Label) &&
                    !string.IsNullOrEmpty(itm.Value))
                    dict[itm.Label].Add(itm.Value);
                else
                    log.Error("Invalid URL Item. Label: " + itm.Label ?? StrNull + " Value: " + itm.Value ?? StrNull);
            }
        }
        /// <summary>
        /// Same routing as ToPPURLField, but only for work, home and other. Any other label,
        /// including a URL-only label, is logged and dropped.
        /// </summary>
        private static void ToPPEmailField(PPWcxf_Field_Email dest, List<TTStringField> src)
        {
            var dict = new Dictionary<string, List<string>>
            {
                { "_$<work>$_", dest.m_Work },
                { "_$<home>$_", dest.m_Home },
                { "_$<other>$_", dest.m_Other }
            };

            foreach (var itm in src)
            {
                if (itm.Label != null &&
                    dict.ContainsKey(itm.Label) &&
                    !string.IsNullOrEmpty(itm.Value))
                    dict[itm.Label].Add(itm.Value);
                else
                    log.Error("Invalid Email Item. Label: " + itm.Label ?? StrNull + " Value: " + itm.Value ?? StrNull);
            }
        }
        /// <summary>
        /// Same routing for the twelve phone labels. These keys must match the ones in the phone
        /// overload of ToTTStringFields; otherwise values would be logged and dropped on the way
        /// back.
        /// </summary>
        private static void ToPPPhoneField(PPWcxf_Field_Phone dest, List<TTStringField> src)
        {
            var dict = new Dictionary<string, List<string>>
            {
                {"_$<work>$_", dest.m_Phone_Work },
                {"_$<home>$_", dest.m_Phone_Home },
                {"_$<other>$_", dest.m_Phone_Other },
                {"_$<work_fax>$_", dest.m_Phone_WorkFax },
                {"_$<home_fax>$_", dest.m_Phone_HomeFax },
                {"_$<other_fax>$_", dest.m_Phone_OtherFax },
                { "_$<google_voice>$_", dest.m_Phone_GoogleVoice },
                { "_$<iphone>$_", dest.m_Phone_iPhone },
                { "_$<main>$_", dest.m_Phone_Main },
                { "_$<mobile>$_", dest.m_Phone_Mobile },
                { "_$<pager>$_", dest.m_Phone_Pager },
                { "_$<primary>$_", dest.m_Phone_Primary },
            };

            foreach (var itm in src)
            {
                if (itm.Label != null &&
                    dict.ContainsKey(itm.Label) &&
                    !string.IsNullOrEmpty(itm.Value))
                    dict[itm.Label].Add(itm.Value);
                else
                    log.Error("Invalid Phone Item. Label: " + itm.Label ?? StrNull + " Value: " + itm.Value);
            }
        }
        /// <summary>
        /// Pairs one raw value with its label. The value is not checked, so empty strings pass
        /// through.
        /// </summary>
        private static TTStringField ToTTString(string src, string label)
            => new TTStringField { Label = label, Value = src };
        /// <summary>
        /// Flattens each URL list into label-tagged items. Output is grouped by label in the order
        /// of this table. A round trip can therefore reorder URLs across labels, while order within
        /// one label is kept.
        /// </summary>
        private static void ToTTStringFields(List<TTStringField> dest, PPWcxf_Field_URL src)
        {
            var lst = new List<Tuple<string, List<string>>>
            {
                Tuple.Create("_$<work>$_", src.m_Work),
                Tuple.Create("_$<home>$_", src.m_Home),
                Tuple.Create("_$<other>$_", src.m_Other),
                Tuple.Create("_$<home_page>$_", src.m_HomePage),
                Tuple.Create("_$<blog>$_", src.m_Blog),
                Tuple.Create("_$<facebook>$_", src.m_Facebook),
                Tuple.Create("_$<linkedIn>$_", src.m_LinkedIn),
                Tuple.Create("_$<plurk>$_", src.m_Plurk),
                Tuple.Create("_$<profile>$_", src.m_Profile),
                Tuple.Create("_$<twitter>$_", src.m_Twitter),
            };

            foreach (var itm in lst)
            {
                // Null or empty category lists are skipped, so they add nothing to dest.
                if (itm.Item2 != null && itm.Item2.Any())
                {
                    var dataSrc = itm.Item2;
                    dataSrc.ForEach(c =>
                    {
                        dest.Add(ToTTString(c, itm.Item1));
                    });
                }
            }
        }
        /// <summary>
        /// Flattens the three e-mail lists in work, home, other order, using the same labels
        /// ToPPEmailField expects.
        /// </summary>
        private static void ToTTStringFields(List<TTStringField> dest, PPWcxf_Field_Email src)
        {
            var lst = new List<Tuple<string, List<string>>>
            {
                Tuple.Create("_$<work>$_", src.m_Work),
                Tuple.Create("_$<home>$_", src.m_Home),
                Tuple.Create("_$<other>$_", src.m_Other),
            };

            foreach (var itm in lst)
            {
                if (itm.Item2 != null && itm.Item2.Any())
                {
                    var dataSrc = itm.Item2;
                    dataSrc.ForEach(c =>
                    {
                        dest.Add(ToTTString(c, itm.Item1));
                    });
                }
            }
        }
        /// <summary>
        /// Flattens the twelve phone lists. The order of this table sets the order of the resulting
        /// phone items.
        /// </summary>
        private static void ToTTStringFields(List<TTStringField> dest, PPWcxf_Field_Phone src)
        {
            var lst = new List<Tuple<string, List<string>>>
            {
                Tuple.Create("_$<work>$_", src.m_Phone_Work),
                Tuple.Create("_$<home>$_", src.m_Phone_Home),
                Tuple.Create("_$<other>$_", src.m_Phone_Other),
                Tuple.Create("_$<work_fax>$_", src.m_Phone_WorkFax),
                Tuple.Create("_$<home_fax>$_", src.m_Phone_HomeFax),
                Tuple.Create("_$<other_fax>$_", src.m_Phone_OtherFax),
                Tuple.Create("_$<google_voice>$_", src.m_Phone_GoogleVoice),
                Tuple.Create("_$<iphone>$_", src.m_Phone_iPhone),
                Tuple.Create("_$<main>$_", src.m_Phone_Main),
                Tuple.Create("_$<mobile>$_", src.m_Phone_Mobile),
                Tuple.Create("_$<pager>$_", src.m_Phone_Pager),
                Tuple.Create("_$<primary>$_", src.m_Phone_Primary),
            };

            foreach (var itm in lst)
            {
                if (itm.Item2 != null && itm.Item2.Any())
                {
                    var dataSrc = itm.Item2;
                    dataSrc.ForEach(c =>
                    {
                        dest.Add(ToTTString(c, itm.Item1));
                    });
                }
            }
        }
        /// <summary>
        /// Reverse lookup of a numeric code in _address_format_map; a code with no entry yields
        /// None. For example, 7 gives India and 42 gives None. Single relies on each code appearing
        /// once; a second entry with the same code would make it throw InvalidOperationException.
        /// </summary>
        private static AddressFormatEnum ToAddressFormatEnum(this int src)
        {
            AddressFormatEnum rtnVal =
                _address_format_map
                .Where(o => o.Value.Equals(src))
                .Select(o => o.Key)
                .DefaultIfEmpty(AddressFormatEnum.None)
                .Single();

            return rtnVal;
        }
        /// <summary>
        /// Forward lookup of the numeric code. A format missing from the map yields 0, which is
        /// also the code for None.
        /// </summary>
        private static int ToPPWcxfClassDefineFormat(this AddressFormatEnum src)
        {
            var rtnVal =
                _address_format_map
                .Where(o => o.Key.Equals(src))
                .Select(o => o.Value)
                .DefaultIfEmpty(0)
                .Single();

            return rtnVal;
        }
        /// <summary>
        /// Copies one address and attaches the label of the list it came from. The numeric format
        /// code is converted to AddressFormatEnum.
        /// </summary>
        private static TTAddressField ToTTAddressL3(PPWcxf_Field_AddressL3 src, string label)
        {
            return new TTAddressField
            {
                Label = label,
                City = src.m_City,
                Street = src.m_Street,
                State = src.m_State,
                Country = src.m_Country,
                CountryCode = src.m_CountryCode,
                ZIP = src.m_ZIP,
                GPS = src.m_GPS,
                Format = ToAddressFormatEnum(src.m_Format),
            };
        }
        /// <summary>
        /// Inverse of ToTTAddressL3, except for the label. ToPPAddress uses the label to pick the
        /// target list instead of storing it.
        /// </summary>
        private static PPWcxf_Field_AddressL3 ToPPAddressL3(TTAddressField src)
        {
            return new PPWcxf_Field_AddressL3
            {
                m_City = src.City,
                m_Street = src.Street,
                m_State = src.State,
                m_Country = src.Country,
                m_CountryCode = src.CountryCode,
                m_ZIP = src.ZIP,
                m_GPS = src.GPS,
                m_Format = src.Format.ToPPWcxfClassDefineFormat()
            };
        }
        /// <summary>
        /// Routes each address into the work, home or other list by exact label match. Unlike the
        /// phone, e-mail and URL helpers, it drops addresses with a null or unknown label without
        /// logging. It does not check whether any address field is empty.
        /// </summary>
        private static void ToPPAddress(PPWcxf_Field_Address dest, List<TTAddressField> src)
        {
            var d_dict = new Dictionary<string, List<PPWcxf_Field_AddressL3>>
            {
                { "_$<work>$_", dest.m_Work },
                { "_$<home>$_", dest.m_Home },
                { "_$<other>$_", dest.m_Other }
            };

            foreach (var itm in src)
            {
                if (itm.Label != null && d_dict.ContainsKey(itm.Label))
                {
                    var addressList = d_dict[itm.Label];
                    var addItm = ToPPAddressL3(itm);
                    addressList.Add(addItm);
                }
            }
        }
        /// <summary>
        /// Flattens the three address lists into labelled items, in work, home, other order. Null
        /// or empty lists are skipped.
        /// </summary>
        private static void ToTTAddress(List<TTAddressField> dest, PPWcxf_Field_Address src)
        {
            var lst = new List<Tuple<string, List<PPWcxf_Field_AddressL3>>>
            {
                Tuple.Create("_$<work>$_", src.m_Work),
                Tuple.Create("_$<home>$_", src.m_Home),
                Tuple.Create("_$<other>$_", src.m_Other),
            };

            foreach (var itm in lst)
            {
                if (itm.Item2 != null && itm.Item2.Any())
                {
                    foreach (var add in itm.Item2)
                        dest.Add(ToTTAddressL3(add, itm.Item1));
                }
            }
        }
        /// <summary>
        /// Flattens one label group's per-service lists into items that carry both the caller's
        /// label and the service string. For example, two QQ values under home become two items
        /// with Label "_$&lt;home&gt;$_" and Service "_$&lt;qq&gt;$_".
        /// </summary>
        private static void ToTTIMFieldL3(List<TTIMField> dest, PPWcxf_Field_IML3 src, string label)
        {
            var lst = new List<Tuple<string, List<string>>>
            {
                Tuple.Create("_$<aim>$_", src.m_AIM),
                Tuple.Create("_$<yahoo_messenger>$_", src.m_YahooMessenger),
                Tuple.Create("_$<msn>$_", src.m_MSN),
                Tuple.Create("_$<icq>$_", src.m_ICQ),
                Tuple.Create("_$<jabber>$_", src.m_Jabber),
                Tuple.Create("_$<qq>$_", src.m_QQ),
                Tuple.Create("_$<google_talk>$_", src.m_GoogleTalk),
            };

            foreach (var itm in lst)
            {
                if (itm.Item2 != null && itm.Item2.Any())
                {
                    foreach (var val in itm.Item2)
                    {
                        var addItm = new TTIMField();
                        addItm.Label = label;
                        addItm.Service = itm.Item1;
                        addItm.Value = val;
                        dest.Add(addItm);
                    }
                }
            }
        }
        /// <summary>
        /// Calls the per-label helper once for each of the three groups. Output is ordered by
        /// label, then by the service order in the helper's table.
        /// </summary>
        private static void ToTTIMFields(List<TTIMField> dest, PPWcxf_Field_IM_104 src)
        {
            ToTTIMFieldL3(dest, src.m_Work, "_$<work>$_");
            ToTTIMFieldL3(dest, src.m_Home, "_$<home>$_");
            ToTTIMFieldL3(dest, src.m_Other, "_$<other>$_");
        }
        /// <summary>
        /// Appends the value to the list for its service inside one label group. An unknown service
        /// is logged and dropped.
        /// </summary>
        private static void ToPPIMFieldL3(PPWcxf_Field_IML3 dest, TTIMField src)
        {
            // Returns before the switch, so an empty service or value is never added. Items coming
            // from ToPPIMFields have already passed the same check.
            if (string.IsNullOrEmpty(src.Service) || string.IsNullOrEmpty(src.Value)) return;

            switch (src.Service)
            {
                case "_$<aim>$_":
                    dest.m_AIM.Add(src.Value);
                    break;
                case "_$<yahoo_messenger>$_":
                    dest.m_YahooMessenger.Add(src.Value);
                    break;
                case "_$<msn>$_":
                    dest.m_MSN.Add(src.Value);
                    break;
                case "_$<icq>$_":
                    dest.m_ICQ.Add(src.Value);
                    break;
                case "_$<jabber>$_":
                    dest.m_Jabber.Add(src.Value);
                    break;
                case "_$<qq>$_":
                    dest.m_QQ.Add(src.Value);
                    break;
                case "_$<google_talk>$_":
                    dest.m_GoogleTalk.Add(src.Value);
                    break;
                default:
                    log.Error("Invalid Instanct Service Type: " + src.Service ?? StrNull);
                    break;
            }
        }
        /// <summary>
        /// Routes each flat item by label to one of the three group objects, then lets
        /// ToPPIMFieldL3 pick the service list. Items missing a label, service or value are skipped
        /// without logging. A non-empty unknown label is logged.
        /// </summary>
        private static void ToPPIMFields(PPWcxf_Field_IM_104 dest, List<TTIMField> src)
        {
            foreach (var itm in src)
            {
                if (!string.IsNullOrEmpty(itm.Label) &&
                    !string.IsNullOrEmpty(itm.Service) &&
                    !string.IsNullOrEmpty(itm.Value))
                {
                    switch (itm.Label)
                    {
                        case "_$<work>$_":
                            ToPPIMFieldL3(dest.m_Work, itm);
                            break;
                        case "_$<home>$_":
                            ToPPIMFieldL3(dest.m_Home, itm);
                            break;
                        case "_$<other>$_":
                            ToPPIMFieldL3(dest.m_Other, itm);
                            break;

                        default:
                            log.Error("Invalid Instant Message Label type: " + itm.Label ?? StrNull);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Converts each labelled DateTime and appends it to the anniversary or the other list.
        /// Items with a null or empty label are skipped silently; any other unknown label is logged
        /// and dropped.
        /// </summary>
        private static void ToPPDateFields(PPWcxf_Field_Date dest, List<TTDateField> src)
        {
            foreach (var itm in src)
            {
                if (string.IsNullOrEmpty(itm.Label))
                    continue;

                var dt = itm.Value.ToPPWcxfDateType();
                switch (itm.Label)
                {
                    case "_$<anniversary>$_":
                        dest.m_Anniversary.Add(dt);
                        break;
                    case "_$<other>$_":
                        dest.m_Other.Add(dt);
                        break;
                    default:
                        log.Error("Invalid Date Label: " + itm.Label ?? StrNull);
                        break;
                }
            }
        }
        /// <summary>
        /// Flattens the anniversary and other lists into labelled TTDateField items, keeping list
        /// order within each label.
        /// </summary>
        private static void ToTTDateFields(List<TTDateField> dest, PPWcxf_Field_Date src)
        {
            var lst = new List<Tuple<string, List<PPWcxf_Field_DateType>>>
            {
                Tuple.Create("_$<anniversary>$_" , src.m_Anniversary),
                Tuple.Create("_$<other>$_" , src.m_Other),
            };

            foreach (var itm in lst)
            {
                if (itm.Item2 != null && itm.Item2.Any())
                {
                    foreach (var val in itm.Item2)
                    {
                        // Without this skip, an all-zero entry would become the date of
                        // DateTime.MinValue and appear as a real date. Partly zero entries are
                        // kept and clamped by ToDateTime.
                        if (val.IsNullOrEmpty()) continue;

                        var dtCnvrtd = val.ToDateTime();
                        var addItm = new TTDateField(itm.Item1, dtCnvrtd);
                        dest.Add(addItm);
                    }
                }
            }
        }
        /// <summary>
        /// For each image present on the flat record, copies its size and bytes. A null image
        /// leaves the target fields at their defaults. Front and rear card images also carry their
        /// recognition language; the ID photo does not.
        /// </summary>
        private static void ProcessImageFields(PPWcxfRecord_V105 dest, TTWCXFRecord_C1 src)
        {
            if (src.IDPhoto != null)
            {
                dest.m_PhotoSize = src.IDPhoto.Size;
                dest.m_Photo = src.IDPhoto.RawBytes;
            }
            if (src.FrontCard != null)
            {
                dest.m_FrontImageSize = src.FrontCard.Size;
                dest.m_FrontImage = src.FrontCard.RawBytes;
                dest.m_RecogLang_Front = src.FrontCard.RecognLangID;
            }
            if (src.RearCard != null)
            {
                dest.m_BackImageSize = src.RearCard.Size;
                dest.m_BackImage = src.RearCard.RawBytes;
                dest.m_RecogLang_Back = src.RearCard.RecognLangID;
            }
        }
        /// <summary>
        /// Creates a TTImageField only when the byte data is non-null. A size with null bytes
        /// creates no image and is lost. Images with no bytes leave the destination properties
        /// untouched.
        /// </summary>
        private static void ProcessImageFields(TTWCXFRecord_C1 dest, PPWcxfRecord_V105 src)
        {
            if (src.m_Photo != null)
            {
                var idPhoto = new TTImageField
                {
                    Size = src.m_PhotoSize,
                    RawBytes = src.m_Photo
                };
                dest.IDPhoto = idPhoto;
            }
            if (src.m_FrontImage != null)
            {
                var frontCard = new TTImageField
                {
                    Size = src.m_FrontImageSize,
                    RawBytes = src.m_FrontImage,
                    RecognLangID = src.m_RecogLang_Front
                };
                dest.FrontCard = frontCard;
            }
            if (src.m_BackImage != null)
            {
                var backCard = new TTImageField
                {
                    Size = src.m_BackImageSize,
                    RawBytes = src.m_BackImage,
                    RecognLangID = src.m_RecogLang_Back
                };
                dest.RearCard = backCard;
            }
        }
        /// <summary>
        /// Maps the two known strings by exact, case-sensitive match. Null or empty gives Undefined
        /// quietly; any other string is logged first.
        /// </summary>
        private static SexEnum ToSexEnum(this string src)
        {
            if (string.IsNullOrEmpty(src)) return SexEnum.Undefined;
            switch (src)
            {
                case "vWCXF_SEX_Male": return SexEnum.Male;
                case "vWCXF_SEX_Female": return SexEnum.Female;
            }
            log.Error("Invalid Sex string, " + src ?? StrNull);
            return SexEnum.Undefined;
        }
        /// <summary>
        /// Undefined also falls into the default branch. Converting a record with no sex set
        /// therefore logs an error and writes an empty string.
        /// </summary>
        private static string ToSexString(this SexEnum src)
        {
            switch (src)
            {
                case SexEnum.Male:
                    return "vWCXF_SEX_Male";
                case SexEnum.Female:
                    return "vWCXF_SEX_Female";

                default:
                    log.Error("Invalid Sex Enum, " + src.ToString());
                    return "";
            }
        }
        /// <summary>
        /// Same pattern as ToSexEnum, for the four blood type strings.
        /// </summary>
        private static BloodTypeEnum ToBloodTypeEnum(this string src)
        {
            if (string.IsNullOrEmpty(src)) return BloodTypeEnum.Undefined;
            switch (src)
            {
                case "vWCXF_BLOOD_A": return BloodTypeEnum.A;
                case "vWCXF_BLOOD_B": return BloodTypeEnum.B;
                case "vWCXF_BLOOD_AB": return BloodTypeEnum.AB;
                case "vWCXF_BLOOD_O": return BloodTypeEnum.O;
            }
            log.Error("Invlaid BloodType string," + src ?? StrNull);
            return BloodTypeEnum.Undefined;
        }
        /// <summary>
        /// Undefined shares the default section, so it is logged and returns an empty string, just
        /// as an out-of-range value does.
        /// </summary>
        private static string ToBloodTypeString(this BloodTypeEnum src)
        {
            switch (src)
            {
                case BloodTypeEnum.A: return "vWCXF_BLOOD_A";
                case BloodTypeEnum.B: return "vWCXF_BLOOD_B";
                case BloodTypeEnum.AB: return "vWCXF_BLOOD_AB";
                case BloodTypeEnum.O: return "vWCXF_BLOOD_O";

                default:
                case BloodTypeEnum.Undefined:
                    log.Error("Invalid BloodType Enum, " + src.ToString());
                    return "";
            }
        }
        /// <summary>
        /// Maps seven education strings by exact match. Null or empty gives Undefined without
        /// logging; anything else unknown is logged.
        /// </summary>
        private static EducationEnum ToEducationEnum(this string src)
        {
            if (string.IsNullOrEmpty(src)) return EducationEnum.Undefined;
            switch (src)
            {
                case "vWCXF_EDU_PrimarySchool": return EducationEnum.PrimarySchool;
                case "vWCXF_EDU_JuniorSchool": return EducationEnum.JuniorSchool;
                case "vWCXF_EDU_SeniorSchool": return EducationEnum.SeniorSchool;
                case "vWCXF_EDU_College": return EducationEnum.College;
                case "vWCXF_EDU_University": return EducationEnum.University;
                case "vWCXF_EDU_Master": return EducationEnum.Master;
                case "vWCXF_EDU_Doctor": return EducationEnum.Doctor;
            }
            log.Error("Invalid Education string, " + src ?? StrNull);
            return EducationEnum.Undefined;
        }
        /// <summary>
        /// Inverse of ToEducationEnum. Undefined and any unlisted value return an empty string
        /// after a logged error.
        /// </summary>
        private static string ToEducationString(this EducationEnum src)
        {
            switch (src)
            {
                case EducationEnum.PrimarySchool: return "vWCXF_EDU_PrimarySchool";
                case EducationEnum.JuniorSchool: return "vWCXF_EDU_JuniorSchool";
                case EducationEnum.SeniorSchool: return "vWCXF_EDU_SeniorSchool";
                case EducationEnum.College: return "vWCXF_EDU_College";
                case EducationEnum.University: return "vWCXF_EDU_University";
                case EducationEnum.Master: return "vWCXF_EDU_Master";
                case EducationEnum.Doctor: return "vWCXF_EDU_Doctor";

                default:
                case EducationEnum.Undefined:
                    log.Error("Invalid Education Enum, " + src.ToString());
                    return "";
            }
        }
        /// <summary>
        /// Maps the twelve sign strings by exact match. These must match the strings in
        /// ToHoroscopeString for a round trip to keep the value. Null or empty gives Undefined
        /// without logging.
        /// </summary>
        private static HoroscopeEnum ToHoroscopeEnum(this string src)
        {
            if (string.IsNullOrEmpty(src)) return HoroscopeEnum.Undefined;

            switch (src)
            {
                case "vWCXF_HORO_AQUARIUS": return HoroscopeEnum.AQUARIUS;
                case "vWCXF_HORO_PIECES": return HoroscopeEnum.PIECES;
                case "vWCXF_HORO_ARIES": return HoroscopeEnum.ARIES;
                case "vWCXF_HORO_TAURUS": return HoroscopeEnum.TAURUS;
                case "vWCXF_HORO_GEMINI": return HoroscopeEnum.GEMINI;
                case "vWCXF_HORO_CANCER": return HoroscopeEnum.CANCER;
                case "vWCXF_HORO_LEO": return HoroscopeEnum.LEO;
                case "vWCXF_HORO_VIRGO": return HoroscopeEnum.VIRGO;
                case "vWCXF_HORO_LIBRA": return HoroscopeEnum.LIBRA;
                case "vWCXF_HORO_SCORPIO": return HoroscopeEnum.SCORPIO;
                case "vWCXF_HORO_SAGITTARIUS": return HoroscopeEnum.SAGITTARIUS;
                case "vWCXF_HORO_CAPRICORN": return HoroscopeEnum.CAPRICORN;
            }
            log.Error("Invalid Horoscope string, " + src ?? StrNull);
            return HoroscopeEnum.Undefined;
        }
        /// <summary>
        /// Undefined and any unlisted value land in the default branch, log an error and return an
        /// empty string.
        /// </summary>
        private static string ToHoroscopeString(this HoroscopeEnum src)
        {
            switch (src)
            {
                case HoroscopeEnum.AQUARIUS: return "vWCXF_HORO_AQUARIUS";
                case HoroscopeEnum.PIECES: return "vWCXF_HORO_PIECES";
                case HoroscopeEnum.ARIES: return "vWCXF_HORO_ARIES";
                case HoroscopeEnum.TAURUS: return "vWCXF_HORO_TAURUS";
                case HoroscopeEnum.GEMINI: return "vWCXF_HORO_GEMINI";
                case HoroscopeEnum.CANCER: return "vWCXF_HORO_CANCER";
                case HoroscopeEnum.LEO: return "vWCXF_HORO_LEO";
                case HoroscopeEnum.VIRGO: return "vWCXF_HORO_VIRGO";
                case HoroscopeEnum.LIBRA: return "vWCXF_HORO_LIBRA";
                case HoroscopeEnum.SCORPIO: return "vWCXF_HORO_SCORPIO";
                case HoroscopeEnum.SAGITTARIUS: return "vWCXF_HORO_SAGITTARIUS";
                case HoroscopeEnum.CAPRICORN: return "vWCXF_HORO_CAPRICORN";

                default:
                    log.Error("Invalid Horoscope string, " + src ?? StrNull);
                    return "";
            }
        }
        /// <summary>
        /// Numeric format codes of the address field, keyed by enum. Both lookups scan it linearly
        /// and require each key and each code to appear once. Because None has code 0, which is
        /// also the fallback of ToPPWcxfClassDefineFormat, None and an unmapped enum produce the
        /// same code.
        /// </summary>
        private static Dictionary<AddressFormatEnum, int> _address_format_map = new Dictionary<AddressFormatEnum, int>
        {
            { AddressFormatEnum.None, 0},
            { AddressFormatEnum.ChinaHongKong, 1},
            { AddressFormatEnum.English, 2},
            { AddressFormatEnum.Europe, 3},
            { AddressFormatEnum.Japan, 4},
            { AddressFormatEnum.TaiwanKorea, 5},
            { AddressFormatEnum.Singapore, 6},
            { AddressFormatEnum.India, 7},
            { AddressFormatEnum.Canada, 8},
            { AddressFormatEnum.Russia, 9},
            { AddressFormatEnum.Hungary, 10}
        };

    }

}
