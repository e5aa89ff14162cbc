/*
 * Converts one TTWCXFRecord_C1 into a WCContact that carries the given GUID. ToWCContact runs the
 * private converters in a fixed order: names, companies, phone, email, URL and miscellaneous
 * strings, instant messages, addresses, dates, then the note. Each converter only reads the source
 * record and adds to the new contact. Source label and service strings are translated through
 * static read-only lookup tables. Unknown labels fall back to the other label, while IM entries
 * with an unknown service are logged and dropped.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TTWCXF_C1.Models;
using WCDatabase.Common;
using WCDatabase.DataModels;

namespace TTWCXF_C1.Extensions
{
    /// <summary>
    /// TTWCXF extension that convert from TTWCXFRecord to WCContact model.
    /// </summary>
    internal static class TTWCXFextension
    {
        /// <summary>
        /// TTWCXF extension that convert from TTWCXFRecord to WCContact model.
        /// </summary>
        /// <param name="src">TTWCXFRecord</param>
        /// <returns>WCContact model instance.</returns>
        public static WCContact ToWCContact(this TTWCXFRecord_C1 src, Guid contactGuid)
        {
            // Step 1 - init
            WCContact dest = new WCContact(contactGuid);

            // Step 2 - Convert to Name field
            ConvertToWCNameField(dest, src);

            // Step 3 - Convert to Company field
            ConvertToWCCompanyField(dest, src);

            // Step 4 - Convert to string fields
            ConvertToWCStringField(dest, src);

            // Step 5 - Convert to IM fields
            ConvertToWCIMField(dest, src);

            // Step 6 - Convert to Address fields
            ConvertToWCAddressField(dest, src);

            // Step 7 - Convert to Date fields
            ConvertToWCDateField(dest, src);

            // Runs last and replaces dest.Note with a new long-string field holding src.Note.
            ConvertToWCFieldMisc(dest, src);

            return dest;
        }

        #region Private methods

        /// <summary>
        /// Placeholder written to the log in place of a null IM service name.
        /// </summary>
        private const string StrNull = "<null>";
        /// <summary>
        /// Fallback label for any source label missing from _labelMap, and the fixed label for
        /// every src.Other entry.
        /// </summary>
        private const string _NonMappedLabel = "_$<other>$_";

        /// <summary>
        /// convert name field, cross jobs, one record may have one or more name fields.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void ConvertToWCNameField(WCContact dest, TTWCXFRecord_C1 src)
        {
            // Each source name becomes its own name field, in source order; Full, PhoneticFull and
            // PhoneticMiddle are not carried over.
            foreach (var item in src.Names)
            {
                WCNameField nx = new WCNameField();
                nx.FirstName = item.First;
                nx.MiddleName = item.Middle;
                nx.LastName = item.Last;
                nx.PhoneticFirstName = item.PhoneticFirst;
                nx.PhoneticLastName = item.PhoneticLast;
                nx.Prefix = item.Prefix;
                nx.Suffix = item.Suffix;
                dest.Names.Add(nx);
            }
        }

        /// <summary>
        /// convert company field, cross jobs, one record may have one or more company Job Title, department fields.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void ConvertToWCCompanyField(WCContact dest, TTWCXFRecord_C1 src)
        {
            int count = src.Companies.Count;
            int countD = src.Department.Count;
            int countP = src.Position.Count;
            // The three lists are zipped by index, so the output has as many entries as the
            // longest list; e.g. 2 companies, 1 department and 3 positions give 3 company fields.
            int max = Math.Max(count, Math.Max(countD, countP));

            // One shared empty company stands in for missing or null entries, so reading
            // company.Name never dereferences null.
            var empty = new TTCompanyField();
            TTCompanyField company = empty;
            string department = string.Empty;
            string position = string.Empty;

            for (int i = 0; i < max; i++)
            {
                // In the example above, at i = 2 both the company and the department are past
                // their list ends, so that field keeps only the third position.
                company = (i >= count) ? empty : (src.Companies[i] ?? empty);
                department = (i < countD) ? src.Department[i] : string.Empty;
                position = (i < countP) ? src.Position[i] : string.Empty;

                var cpf = new WCCompanyField();
                cpf.Name = company.Name;
                cpf.PhoneticName = company.PhoneticName;
                cpf.Department = department;
                cpf.JobTitle = position;
                dest.Companies.Add(cpf);
            }
        }
        /// <summary>
        /// Maps source label constants to contact label strings; Facebook, LinkedIn, Plurk and
        /// Twitter collapse to the other label, Primary maps to the main label, and some spellings
        /// change, e.g. Label.WorkFax (_$&lt;work_fax&gt;$_) becomes _$&lt;workfax&gt;$_.
        /// </summary>
        private static readonly Dictionary<string, string> _labelMap = new Dictionary<string, string>()
            {
                { TTWCXF_C1.Models.Label.Anniversary,        "_$<anniversary>$_"},
                { TTWCXF_C1.Models.Label.Facebook,           "_$<other>$_"},
                { TTWCXF_C1.Models.Label.GoogleVoice,        "_$<googlevoice>$_"},
                { TTWCXF_C1.Models.Label.Home,               "_$<home>$_"},
                { TTWCXF_C1.Models.Label.HomeFax,            "_$<homefax>$_"},
                { TTWCXF_C1.Models.Label.HomePage,           "_$<home_page>$_"},
                { TTWCXF_C1.Models.Label.iPhone,             "_$<iphone>$_"},
                { TTWCXF_C1.Models.Label.LinkedIn,           "_$<other>$_"},
                { TTWCXF_C1.Models.Label.Main,               "_$<main>$_"},
                { TTWCXF_C1.Models.Label.Mobile,             "_$<mobile>$_"},
                { TTWCXF_C1.Models.Label.OtherFax,           "_$<otherfax>$_"},
                { TTWCXF_C1.Models.Label.Other,              "_$<other>$_"},
                { TTWCXF_C1.Models.Label.Pager,              "_$<pager>$_"},
                { TTWCXF_C1.Models.Label.Plurk,              "_$<other>$_"},
                { TTWCXF_C1.Models.Label.Primary,            "_$<main>$_"},
                { TTWCXF_C1.Models.Label.Profile,            "_$<profile>$_"},
                { TTWCXF_C1.Models.Label.Work,               "_$<work>$_"},
                { TTWCXF_C1.Models.Label.Blog,               "_$<blog>$_"},
                { TTWCXF_C1.Models.Label.Twitter,            "_$<other>$_"},
                { TTWCXF_C1.Models.Label.WorkFax,            "_$<workfax>$_"},
            };

        /// <summary>
        /// Lookup corresponding WCXF label type from label map.
        /// </summary>
        /// <param name="wcxfLabel"></param>
        /// <returns></returns>
        private static string ToWCCLabelType(string wcxfLabel)
        {
            // Starts from the fallback, so any label not in the map, including an empty one, comes
            // back as the other label.
            string result = _NonMappedLabel;
            if (_labelMap.ContainsKey(wcxfLabel))
            {
                result = _labelMap[wcxfLabel];
            }
            
            return result;
        }

        /// <summary>
        /// convert multi-string field, cross jobs, one record may contain multi-phone, email or url fields.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void ConvertToWCStringField(WCContact dest, TTWCXFRecord_C1 src)
        {
            // Pairs each destination list with its source list so one loop handles phones, emails
            // and URLs alike, keeping source order within each list.
            var tuplePairs = new Tuple<List<WCStringField>, List<TTStringField>>[] {
                Tuple.Create(dest.Phones, src.Phones), 
                Tuple.Create(dest.Emails, src.Emails), 
                Tuple.Create(dest.Urls, src.Urls)
            };
            WCStringField wsf;
            foreach (var pair in tuplePairs)
            {
                foreach (var item in pair.Item2)
                {
                    wsf = new WCStringField();
                    // Phone, email and URL labels all go through the same label map, e.g.
                    // Label.Mobile stays _$<mobile>$_.
                    wsf.Label = ToWCCLabelType(item.Label);
                    wsf.Value = item.Value;
                    pair.Item1.Add(wsf);
                }
            }


            // bonus: NickName, UnifiedBusinessNumber, other
            Tuple<List<string>, string>[] misclaneousPair = new Tuple<List<string>, string>[] {
                Tuple.Create<List<string>, string>(src.NickName, "_$<nickname>$_"),
                Tuple.Create<List<string>, string>(src.UnifiedBusinessNumber, "_$<unified_business_number>$_"),
                Tuple.Create<List<string>, string>(src.Other, _NonMappedLabel)
            };
            // Nicknames, business numbers and src.Other values all go into dest.Others, in that
            // order, each tagged with the fixed label of its kind rather than a mapped one.
            WCStringField rws;
            foreach (var pair in misclaneousPair)
            {
                foreach (var item in pair.Item1)
                {
                    rws = new WCStringField();
                    rws.Label = pair.Item2;
                    rws.Value = item;
                    dest.Others.Add(rws);
                }
            }
        }

        /// <summary>
        /// Returns the mapped service string, or string.Empty for a null or unknown service, which
        /// ConvertToWCIMField takes as the signal to skip the entry.
        /// </summary>
        private static string ToWCCIMServiceType(string wcxfIMService)
        {
            if (wcxfIMService != null && _servMap.ContainsKey(wcxfIMService))
            {
                return _servMap[wcxfIMService];
            }
            else return string.Empty;
        }

        /// <summary>
        /// A value outside the map, such as an undefined integer cast to AddressFormatEnum, yields
        /// WCCAddressFormatType.None.
        /// </summary>
        private static WCCAddressFormatType ToWCCAddressFormatType(AddressFormatEnum wcxfAddressFrt)
        {
            if (_addrFrtMap.ContainsKey(wcxfAddressFrt))
            {
                return _addrFrtMap[wcxfAddressFrt];
            }
            else return WCCAddressFormatType.None;
        }

        /// <summary>
        /// Keys are the IMService constants; most targets repeat the key, but Jabber and Yahoo
        /// Messenger map to other spellings, e.g. _$&lt;yahoo_messenger&gt;$_ becomes
        /// _$&lt;yahoo_message&gt;$_.
        /// </summary>
        private static readonly Dictionary<string, string> _servMap = new Dictionary<string, string>()
        {
            {Models.IMService.AIM, "_$<aim>$_" },
            {Models.IMService.GoogleTalk, "_$<google_talk>$_" },
            {Models.IMService.ICQ, "_$<icq>$_" },
            {Models.IMService.Jabber, "_$<Jabber>$_" },
            {Models.IMService.MSN, "_$<msn>$_" },
            {Models.IMService.QQ, "_$<qq>$_" },
            {Models.IMService.YahooMesenger, "_$<yahoo_message>$_" },
        };

        /// <summary>
        /// Maps each AddressFormatEnum member one-to-one onto the WCCAddressFormatType member of
        /// the same name.
        /// </summary>
        private static readonly Dictionary<AddressFormatEnum, WCCAddressFormatType> _addrFrtMap = new Dictionary<AddressFormatEnum, WCCAddressFormatType>()
        {
            { AddressFormatEnum.None, 	            WCCAddressFormatType.None},
            { AddressFormatEnum.ChinaHongKong,	    WCCAddressFormatType.ChinaHongKong},
            { AddressFormatEnum.English,	        WCCAddressFormatType.English},
            { AddressFormatEnum.Europe,	            WCCAddressFormatType.Europe},
            { AddressFormatEnum.Japan,	            WCCAddressFormatType.Japan},
            { AddressFormatEnum.TaiwanKorea,	    WCCAddressFormatType.TaiwanKorea},
            { AddressFormatEnum.Singapore,	        WCCAddressFormatType.Singapore},
            { AddressFormatEnum.India,	            WCCAddressFormatType.India},
            { AddressFormatEnum.Canada,	            WCCAddressFormatType.Canada},
            { AddressFormatEnum.Russia,	            WCCAddressFormatType.Russia},
            { AddressFormatEnum.Hungary,	        WCCAddressFormatType.Hungary},

        };
        /// <summary>
        /// convert address fields, cross jobs, one record may have one or more address fields.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void ConvertToWCAddressField(WCContact dest, TTWCXFRecord_C1 src)
        {
            WCAddressField waf;
            foreach (var item in src.Addresses)
            {
                waf = new WCAddressField();
                // Address labels use the same label map as phones, so an unmapped address label
                // becomes the other label.
                waf.Label = ToWCCLabelType(item.Label);
                waf.State = item.State;
                waf.Street = item.Street;
                waf.City = item.City;
                waf.Country = item.Country;
                waf.CountryCode = item.CountryCode;
                waf.ZIP = item.ZIP;
                waf.GPS = item.GPS;
                waf.FormatType = ToWCCAddressFormatType(item.Format);

                dest.Addresses.Add(waf);
            }
        }

        /// <summary>
        /// convert Instant Message fields, cross jobs, one record may have one or more IM fields.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void ConvertToWCIMField(WCContact dest, TTWCXFRecord_C1 src)
        {
            // Regular IM entries are added first and Skype entries after them, so Skype accounts
            // end up at the end of dest.InstantMessages.
            string service;
            WCInstantMessageField wmf;
            foreach (var item in src.IMs)
            {
                /*
                 * Service
                 */
                service = ToWCCIMServiceType(item.Service);
                // An empty result means the service was null or not in _servMap; the entry is
                // logged as an error and skipped rather than stored without a service.
                if (string.IsNullOrEmpty(service))
                {
                    log.Error("Invalid Instant Message Service, " + (item.Service ?? StrNull));
                    continue;
                }

                wmf = new WCInstantMessageField();
                // IM fields get an empty label whatever the source label was.
                wmf.Label = string.Empty;
                wmf.Service = service;
                wmf.User = item.Value;
                dest.InstantMessages.Add(wmf);
            }

            WCInstantMessageField raw;
            foreach (var item in src.Skype)
            {
                raw = new WCInstantMessageField();
                // Skype values come from a plain string list, so the service is fixed and no label
                // is assigned.
                raw.Service = "_$<skype>$_";
                raw.User = item;
                dest.InstantMessages.Add(raw);
            }
        }

        /// <summary>
        /// convert date fields, cross jobs, one record may have one or more date fields.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        private static void ConvertToWCDateField(WCContact dest, TTWCXFRecord_C1 src)
        {
            /*
            * normal Date field
            */
            WCDateField wdf;
            // Each date keeps its DateTime unchanged and maps its label, e.g. Label.Anniversary
            // stays _$<anniversary>$_.
            foreach (var item in src.Dates)
            {
                wdf = new WCDateField();
                wdf.Label = ToWCCLabelType(item.Label);
                wdf.DateTime = item.Value;
                dest.Dates.Add(wdf);
            }
            /*
             * Birthday
             */
            WCDateField td;
            // Birthday is set only when the source has one; a null source birthday leaves
            // dest.Birthday untouched.
            if (src.Birthday != null)
            {
                td = new WCDateField();
                td.Label = "_$<birthday>$_";
                // The cast cannot fail here because the null case was excluded above.
                td.DateTime = (DateTime)src.Birthday;
                dest.Birthday= td;
            }
        }

        /// <summary>
        /// Copies the note into a long-string field typed as a note; an empty note still produces a
        /// field.
        /// </summary>
        private static void ConvertToWCFieldMisc(WCContact dest, TTWCXFRecord_C1 src)
        {
            dest.Note = new WCLongStringField(WCCContactFieldType.Note)
            {
                Value = src.Note,
            };
        }
        #endregion
        
        /// <summary>
        /// Logger for the class, used to report IM entries whose service cannot be mapped.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
