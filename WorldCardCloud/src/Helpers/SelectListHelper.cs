/*
 * Builds the option lists that MVC views render as drop-downs. Each list is a sequence of
 * SelectListItem whose Value is posted back and whose Text is usually a localized Resource string.
 * Fixed lists pair numeric codes or bracketed label tokens with captions, while others come from
 * enum reflection, a country lookup, an address format array or AD server records. Most builders
 * mark the caller's current value as Selected, comparing numbers by equality and label tokens
 * case-insensitively through IsEqual. The country list turns a numeric language code into a
 * culture name with MapLanguageCode and, if the requested country is absent, takes a default from
 * the thread culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Threading;
using WCAddressUtility;
using WCAddressUtility.DataModel;
using WCDatabase.DataModels;
using WCDatabase.Common;
using WCDatabase.Models;
using WorldCardCloud.ViewModels;
using WCResources;

namespace WorldCardCloud.Helpers
{
    /// <summary>
    /// Holds only static builders, so instances carry no state and calls do not affect one another.
    /// </summary>
    public class SelectListHelper
    {
        /// <summary>
        /// Compares case-insensitively by lowering both sides with the current culture, so a stored
        /// "_$&lt;jabber&gt;$_" matches "_$&lt;Jabber&gt;$_". A null on either side throws
        /// NullReferenceException, so the label builders need a non-null selected value.
        /// </summary>
        private static bool IsEqual(string src, string target)
        {
            return src.ToLower().Equals(target.ToLower());
        }

        /// <summary>
        /// The enum value is cast to int and SelectList marks the item whose Key equals it. So 1
        /// preselects creation time and 0 modification time, while any other value leaves nothing
        /// selected.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeDateRangeSelectList(AdvSearchDateRangeType selected)
        {
            Dictionary<int, string> dataRange = new Dictionary<int, string> { 
                { 1, Resource.IDS_Common_CreateTime }, 
                { 0, Resource.IDS_Common_ModifyTime } 
            };

            // SelectList reads the Key and Value properties of each dictionary entry by name,
            // using Key as the posted value and Value as the caption.
            return new SelectList(dataRange, "Key", "Value", (int)selected);
        }

        /// <summary>
        /// Offers the fields an advanced contact search can target, each keyed by an int that is
        /// compared with the cast selected field type. The initializer lists Address (5) before
        /// Email (4) and the public note (9) before the custom field (8), so the keys do not run in
        /// numeric order.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeQueryFieldList(WCContactQueryFieldType selected)
        {
            Dictionary<int, string> fieldList = new Dictionary<int, string>
            { 
                { 1, Resource.IDS_Search_AdvancedSearch_Name },
                { 2, Resource.IDS_Search_AdvancedSearch_Company },
                { 3, Resource.IDS_Search_AdvancedSearch_Phone },
                { 5, Resource.IDS_Search_AdvancedSearch_Address},
                { 4, Resource.IDS_Search_AdvancedSearch_Email },
                { 6, Resource.IDS_Search_AdvancedSearch_Url },
                { 7, Resource.IDS_Search_AdvancedSearch_IM },
                { 9, Resource.IDS_Search_AdvancedSearch_PublicNoteField },
                { 8, Resource.IDS_Search_AdvancedSearch_CustomField },
                { 10, Resource.IDS_Search_AdvancedSearch_EventField }
            };

            // The option whose key equals (int)selected is preselected; for example, a value that
            // casts to 3 marks the phone entry.
            SelectList list = new SelectList(fieldList, "Key", "Value", (int)selected);

            return list;
        }

        /// <summary>
        /// Offers 1 to 10, with each key equal to its caption. A selected value outside 1..10
        /// leaves no option preselected.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeAutoReloginIntervalList(int selected)
        {
            Dictionary<int, int> autoReLoginIntervalList = new Dictionary<int, int> 
            {
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
                { 4, 4 },
                { 5, 5 },
                { 6, 6 },
                { 7, 7 },
                { 8, 8 },
                { 9, 9 },
                { 10, 10 },
            };

            return new SelectList(autoReLoginIntervalList, "Key", "Value", selected);
        }

        /// <summary>
        /// The sync interval steps are 1, 5, 10 and then every 10 up to 60. Only an exact match is
        /// preselected, so 15 marks nothing.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeAutoSyncContactsIntervalList(int selected)
        {
            Dictionary<int, int> autoSyncContactList = new Dictionary<int, int> 
            {
                { 1, 1 },
                { 5, 5 },
                { 10, 10 },
                { 20, 20 },
                { 30, 30 },
                { 40, 40 },
                { 50, 50 },
                { 60, 60 },
            };

            return new SelectList(autoSyncContactList, "Key", "Value", selected);
        }

        /// <summary>
        /// Uses the same 1, 5, 10 to 60 steps as the sync list, and again only an exact match is
        /// preselected.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeAutoUploadContactsIntervalList(int selected)
        {
            Dictionary<int, int> autoUploadContactList = new Dictionary<int, int> 
            {
                { 1, 1 },
                { 5, 5 },
                { 10, 10 },
                { 20, 20 },
                { 30, 30 },
                { 40, 40 },
                { 50, 50 },
                { 60, 60 },
            };

            return new SelectList(autoUploadContactList, "Key", "Value", selected);
        }

        /// <summary>
        /// Takes no selection, so neither option is marked. Posting 0 picks the English choice and
        /// 1 the CJK choice.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeCustomFieldRecogLangList()
        {
            Dictionary<int, string> fieldList = new Dictionary<int, string>
            { 
                { 0, Resource.IDS_Settings_CustomFieldRecogLang_Eng },
                { 1, Resource.IDS_Settings_CustomFieldRecogLang_CJK },
            };

            return new SelectList(fieldList, "Key", "Value");
        }

        /// <summary>
        /// Builds the system log action filter. Code 3 is paired with the all-actions caption, and
        /// the rest fall into hundreds: cards 1xx, categories 2xx, accounts and groups 3xx,
        /// permissions 4xx, and login and logout 5xx.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeSystemLogActionList(WCCSysLogActionType selected)
        {
            // A list, unlike a dictionary, keeps the entries in the written order, so the
            // all-actions entry comes first in the drop-down.
            List<KeyValuePair<int, string>> actionStringPair = new List<KeyValuePair<int, string>> 
            {
                new KeyValuePair<int, string>(3, Resource.IDS_SystemLog_Action_All), 
                         
                new KeyValuePair<int, string>(100, Resource.IDS_SystemLog_Action_CreateCard),
                new KeyValuePair<int, string>(101, Resource.IDS_SystemLog_Action_DeleteCard),
                new KeyValuePair<int, string>(102, Resource.IDS_SystemLog_Action_UpdateCard),
                new KeyValuePair<int, string>(103, Resource.IDS_SystemLog_Action_MoveCard),

                new KeyValuePair<int, string>(200, Resource.IDS_SystemLog_Action_CreateCategory),
                new KeyValuePair<int, string>(201, Resource.IDS_SystemLog_Action_DeleteCategory),
                new KeyValuePair<int, string>(202, Resource.IDS_SystemLog_Action_UpdateCategory),
                new KeyValuePair<int, string>(203, Resource.IDS_SystemLog_Action_MoveCategory),

                new KeyValuePair<int, string>(300, Resource.IDS_SystemLog_Action_CreateAccount),
                new KeyValuePair<int, string>(301, Resource.IDS_SystemLog_Action_DeleteAccount),
                new KeyValuePair<int, string>(302, Resource.IDS_SystemLog_Action_UpdateAccount),
                new KeyValuePair<int, string>(303, Resource.IDS_SystemLog_Action_CreateAccountGroup),
                new KeyValuePair<int, string>(304, Resource.IDS_SystemLog_Action_DeleteAccountGroup),
                new KeyValuePair<int, string>(305, Resource.IDS_SystemLog_Action_UpdateAccountGroup),
                new KeyValuePair<int, string>(306, Resource.IDS_SystemLog_Action_AddAccountIntoGroup),
                new KeyValuePair<int, string>(307, Resource.IDS_SystemLog_Action_RemoveAccountFromGroup),

                new KeyValuePair<int, string>(400, Resource.IDS_SystemLog_Action_SetAccountPermission),
                new KeyValuePair<int, string>(401, Resource.IDS_SystemLog_Action_SetGroupPermission),
                new KeyValuePair<int, string>(402, Resource.IDS_SystemLog_Action_RemoveAccountPermission),
                new KeyValuePair<int, string>(403, Resource.IDS_SystemLog_Action_RemoveGroupPermission),
                new KeyValuePair<int, string>(404, Resource.IDS_SystemLog_Action_InheritPermission),
                new KeyValuePair<int, string>(405, Resource.IDS_SystemLog_Action_RemoveAllPermissionOfCategory),

                new KeyValuePair<int, string>(500, Resource.IDS_SystemLog_Action_Login),
                new KeyValuePair<int, string>(501, Resource.IDS_SystemLog_Action_Logout)
            };

            // MakeSelectList marks the entry whose code equals (int)selected; for example, a value
            // that casts to 500 marks the login entry.
            return MakeSelectList(actionStringPair, (int)selected);
        }

        /// <summary>
        /// Each code is taken from a QueryDateRange member itself, so a posted value always casts
        /// back to one of the four members.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeSystemLogDateTypeList(QueryDateRange selected)
        {
            List<KeyValuePair<int, string>> dateTypeStringPair = new List<KeyValuePair<int, string>> 
            {
                new KeyValuePair<int, string>((int)QueryDateRange.NoLimit, Resource.IDS_SystemLog_Date_NoLimit),
                new KeyValuePair<int, string>((int)QueryDateRange.Today, Resource.IDS_SystemLog_Date_Today),
                new KeyValuePair<int, string>((int)QueryDateRange.PastWeek, Resource.IDS_SystemLog_Date_PastWeek),
                new KeyValuePair<int, string>((int)QueryDateRange.PastMonth, Resource.IDS_SystemLog_Date_PastMonth)
            };

            return MakeSelectList(dateTypeStringPair, (int)selected);
        }

        /// <summary>
        /// Keeps the list's order and sets Selected on every item whose key equals selected, so
        /// duplicate keys would all be marked. Value is the key's decimal string, so 305 posts
        /// "305".
        /// </summary>
        private static IEnumerable<SelectListItem> MakeSelectList(List<KeyValuePair<int, string>> enumStringPair, int selected)
        {
            List<SelectListItem> list = new List<SelectListItem>();

            foreach (KeyValuePair<int, string> pair in enumStringPair)
            {
                list.Add(new SelectListItem
                {
                    Selected = selected.Equals(pair.Key),
                    Text = pair.Value,
                    Value = pair.Key.ToString()
                });
            }

            return list;
           
        }


        /// <summary>
        /// Walks the dictionary in its enumeration order and assigns only Text and Value, so every
        /// item it builds is unselected.
        /// </summary>
        private static IEnumerable<SelectListItem> MakeSelectList(Dictionary<int, string> enumStringPair, int selected)
        {
            List<SelectListItem> list = new List<SelectListItem>();

            foreach (KeyValuePair<int, string> pair in enumStringPair)
            {
                list.Add(new SelectListItem
                {
                    Text = pair.Value,
                    Value = pair.Key.ToString()
                });
            }

            return list;
        }

        /// <summary>
        /// Turns every member of enum T into an option, captioned by the member name. When
        /// useValueAsText is true, the numeric value is used as both caption and value. The runtime
        /// check is needed because the struct, IConvertible constraint also admits types such as
        /// int.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeEnumTypeSelectList<T>(T selected, bool useValueAsText = false) where T : struct, IConvertible
        {
            #region Exception
            // Rejects a non-enum T with ArgumentException before any reflection runs.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            #endregion

            // Enum.GetNames and Enum.GetValues both return members sorted by their binary values,
            // so position index refers to the same member in both arrays.
            string[] typeStringArray = Enum.GetNames(typeof(T));
            Array typeValueArray = Enum.GetValues(typeof(T));

            List<SelectListItem> list = new List<SelectListItem>();

            int index = 0;
            // Example: for an enum with A = 0 and B = 2 and selected B, the items are ("A", "0")
            // and ("B", "2", selected). With useValueAsText they are ("0", "0") and ("2", "2",
            // selected).
            foreach (var typeValue in typeValueArray)
            {
                var text = typeStringArray[index];
                // Unboxing the boxed member to int works only when the enum's underlying type is
                // int; any other underlying type throws InvalidCastException here.
                var value = ((int)typeValue).ToString();

                // selected.Equals compares selected with the boxed member, so every member equal
                // to selected is marked.
                if(!useValueAsText)
                    list.Add(new SelectListItem { Selected = selected.Equals(typeValue), Text = text, Value = value });
                else
                    list.Add(new SelectListItem { Selected = selected.Equals(typeValue), Text = value, Value = value });

                index++;
            }

            return list;
        }


        /// <summary>
        /// Lists each WCContactQueryFieldType member with its raw member name as caption and its
        /// int value as value. It pairs names and values by index in the same way as
        /// MakeEnumTypeSelectList.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeQueryFieldSelectList(string selected)
        {
            string[] typeStringArray = Enum.GetNames(typeof(WCContactQueryFieldType));
            Array typeValueArray = Enum.GetValues(typeof(WCContactQueryFieldType));

            List<SelectListItem> list = new List<SelectListItem>();

            int index = 0;
            foreach (var typeValue in typeValueArray)
            {
                var text = typeStringArray[index];
                var value = ((int)typeValue).ToString();

                list.Add(new SelectListItem { Text = text, Value = value });

                index++;
            }

            return list;
        }

        /// <summary>
        /// Builds the work, home and other choices for address or email labels. Both field types
        /// post the same tokens "_$&lt;work&gt;$_", "_$&lt;home&gt;$_" and "_$&lt;other&gt;$_";
        /// only the captions change.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeCommonLabelSelectList(string selected, WCCContactFieldType fieldType)
        {
            List<string> labelList = new List<string>();
            

            #region Edit Label
            // Only Address and Email fill labelList. The reads of indexes 0 to 2 below need all
            // three entries, so any other field type raises ArgumentOutOfRangeException there.
            switch (fieldType)
            {
                case WCCContactFieldType.Address:
                    {
                        labelList.Add(Resource.IDS_ContactDetail_Address_Work);
                        labelList.Add(Resource.IDS_ContactDetail_Address_Home);
                        labelList.Add(Resource.IDS_ContactDetail_Address_Other);
                    }
                    break;
                case WCCContactFieldType.Email:
                    {
                        labelList.Add(Resource.IDS_ContactDetail_Email_Work);
                        labelList.Add(Resource.IDS_ContactDetail_Email_Home);
                        labelList.Add(Resource.IDS_ContactDetail_Email_Other);
                    }
                    break;
            }
            #endregion

            // The caption indexes must follow the Add order above: 0 is work, 1 is home and 2 is
            // other.
            IEnumerable<SelectListItem> list = new List<SelectListItem> 
            { 
                new SelectListItem { Selected = IsEqual(selected, "_$<work>$_"), Text = labelList[0], Value = "_$<work>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<home>$_"), Text = labelList[1], Value = "_$<home>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<other>$_"), Text = labelList[2], Value = "_$<other>$_" },
            };

            return list;
        }

        /// <summary>
        /// Offers eleven phone label tokens. Matching is case-insensitive, so a stored
        /// "_$&lt;Mobile&gt;$_" still preselects the mobile entry, and an unknown token leaves none
        /// selected.
        /// </summary>
        public static IEnumerable<SelectListItem> MakePhoneLabelSelectList(string selected)
        {
            IEnumerable<SelectListItem> list = new List<SelectListItem> 
            { 
                new SelectListItem { Selected = IsEqual(selected, "_$<work>$_"), Text = Resource.IDS_ContactDetail_Phone_Work, Value = "_$<work>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<home>$_"), Text = Resource.IDS_ContactDetail_Phone_Home, Value = "_$<home>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<main>$_"), Text = Resource.IDS_ContactDetail_Phone_Main, Value = "_$<main>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<workfax>$_"), Text = Resource.IDS_ContactDetail_Phone_WorkFax, Value = "_$<workfax>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<homefax>$_"), Text = Resource.IDS_ContactDetail_Phone_HomeFax, Value = "_$<homefax>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<mobile>$_"), Text = Resource.IDS_ContactDetail_Phone_Mobile, Value = "_$<mobile>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<pager>$_"), Text = Resource.IDS_ContactDetail_Phone_Pager, Value = "_$<pager>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<googlevoice>$_"), Text = Resource.IDS_ContactDetail_Phone_GoogleVoice, Value = "_$<googlevoice>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<iphone>$_"), Text = Resource.IDS_ContactDetail_Phone_iPhone, Value = "_$<iphone>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<other>$_"), Text = Resource.IDS_ContactDetail_Phone_OtherPhone, Value = "_$<other>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<otherfax>$_"), Text = Resource.IDS_ContactDetail_Phone_OtherFax, Value = "_$<otherfax>$_" },
            };

            return list;
        }

        /// <summary>
        /// Offers six URL label tokens. Work, home and other reuse the same tokens as the phone and
        /// address lists, each with a URL-specific caption.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeUrlLabelSelectList(string selected)
        {
            IEnumerable<SelectListItem> list = new List<SelectListItem> 
            { 
                new SelectListItem { Selected = IsEqual(selected, "_$<work>$_"), Text = Resource.IDS_ContactDetail_Url_Work, Value = "_$<work>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<home>$_"), Text = Resource.IDS_ContactDetail_Url_Home, Value = "_$<home>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<other>$_"), Text = Resource.IDS_ContactDetail_Url_Other, Value = "_$<other>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<home_page>$_"), Text = Resource.IDS_ContactDetail_Url_HomePage, Value = "_$<home_page>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<blog>$_"), Text = Resource.IDS_ContactDetail_Url_Blog, Value = "_$<blog>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<profile>$_"), Text = Resource.IDS_ContactDetail_Url_Profile, Value = "_$<profile>$_" },
            };

            return list;
        }

        /// <summary>
        /// The IM tokens mix case, as in "_$&lt;Jabber&gt;$_", but IsEqual lowers both sides, so
        /// the stored casing does not matter.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeInstantMessageServiceSelectList(string selected)
        {
            IEnumerable<SelectListItem> list = new List<SelectListItem> 
            { 
                new SelectListItem { Selected = IsEqual(selected, "_$<msn>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_Messenger, Value = "_$<msn>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<skype>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_Skype, Value = "_$<skype>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<qq>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_QQ, Value = "_$<qq>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<yahoo_message>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_YahooMessage, Value = "_$<yahoo_message>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<icq>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_ICQ, Value = "_$<icq>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<google_talk>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_GoogleTalk, Value = "_$<google_talk>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<Jabber>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_Jabber, Value = "_$<Jabber>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<aim>$_"), Text = Resource.IDS_ContactDetail_InstantMessage_AIM, Value = "_$<aim>$_" }
            };

            return list;
        }

        /// <summary>
        /// Offers only anniversary and other; a null selected throws inside IsEqual.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeDateLabelSelectList(string selected)
        {
            IEnumerable<SelectListItem> list = new List<SelectListItem>
            { 
                new SelectListItem { Selected = IsEqual(selected, "_$<anniversary>$_"), Text = Resource.IDS_ContactDetail_Date_Anniversary, Value = "_$<anniversary>$_" },
                new SelectListItem { Selected = IsEqual(selected, "_$<other>$_"), Text = Resource.IDS_ContactDetail_Date_Other, Value = "_$<other>$_" },
            };

            return list;
        }

        /// <summary>
        /// Builds the country drop-down with names in the language given by langCode. It preselects
        /// countryCode when that code is in the fetched list; otherwise it picks a default country
        /// from the current thread culture.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeCountrySelectList(int langCode, string countryCode)
        {
            CountryUtility countryHelper = new CountryUtility();
            IEnumerable<SelectListItem> list = new List<SelectListItem>();

            // langCode decides the language of the country names, while displayLanguage separately
            // decides the fallback country.
            var code = MapLanguageCode(langCode);
            var displayLanguage = Thread.CurrentThread.CurrentCulture.Name;
            // The culture is reduced to one the application implements, and "en-US" is shortened
            // to "en" to match the switch below. zh-TW, zh-CN and ja-JP keep their full names.
            displayLanguage = CultureHelper.GetImplementedCulture(displayLanguage);
            if (displayLanguage.Equals("en-US")) displayLanguage = "en";

            IEnumerable<CountryMap> countryMapList;
            countryMapList = countryHelper.GetCountryList(code);
            // A null list from the lookup is raised as NullReferenceException here, before Any
            // would touch it.
            if (countryMapList == null) throw new NullReferenceException();

            // A null code becomes "none" so the lowercase comparison below does not throw. Unless
            // the list holds a country coded "none", this leads to the fallback.
            if (countryCode == null) { countryCode = "none"; }

            // Codes are compared case-insensitively, so an input of "TW" finds "tw" in the list.
            var isCodeInList = countryMapList.Any(obj => obj.CountryCode.ToLower().Equals(countryCode.ToLower()));
            if (!isCodeInList)
            {
                // Example: with countryCode null and thread culture ja-JP, the code becomes "jp";
                // any culture not named here gives "tw". The fallback code is not checked against
                // the list, so if it is absent no option is selected.
                switch (displayLanguage)
                {
                    case "zh-TW": countryCode = "tw"; break;
                    case "zh-CN": countryCode = "cn"; break;
                    case "en": countryCode = "us"; break;
                    case "ja-JP": countryCode = "jp"; break;
                    default: countryCode = "tw"; break;
                }
            }

            foreach (var obj in countryMapList)
            {
                // Each pass wraps the sequence in one more Concat, so the result is a lazy chain
                // over items already created in this loop.
                list = list.Concat(new SelectListItem[]
                {
                    new SelectListItem 
                    { 
                        // Matching is case-insensitive, so when codes in the lookup are unique
                        // exactly one option can be marked.
                        Selected = IsEqual(obj.CountryCode, countryCode), 
                        Text = obj.CountryName, Value = obj.CountryCode
                    }
                });
            }

            return list;
        }

        /// <summary>
        /// Maps a numeric language code to the culture name passed to CountryUtility. A code of 0,
        /// or any code not listed, falls back to the current thread culture.
        /// </summary>
        private static string MapLanguageCode(int langCode)
        {
            var mappedCode = string.Empty;
            var isLangCodeMapped = false;

            // A code of 0 skips the switch entirely, and an unlisted code resets isLangCodeMapped
            // in the default branch, so both reach the fallback below.
            if (langCode != 0)
            {
                isLangCodeMapped = true;
                switch (langCode)
                {
                    // Both 4 and 1028 map to "zh-TW". For example, 1041 gives "ja" and 2052 gives
                    // "zh-CN".
                    case 4: case 1028:
                        mappedCode = "zh-TW"; break;
                    case 2052:
                        mappedCode = "zh-CN"; break;
                    case 1033:
                        mappedCode = "en"; break;
                    case 1036:
                        mappedCode = "fr"; break;
                    case 1031:
                        mappedCode = "de"; break;
                    case 1041:
                        mappedCode = "ja"; break;
                    case 1043:
                        mappedCode = "nl"; break;
                    case 1040:
                        mappedCode = "it"; break;
                    case 1034:
                        mappedCode = "es"; break;
                    case 2070:
                        mappedCode = "pt"; break;
                    case 1046:
                        mappedCode = "pt-PT"; break;
                    case 1030:
                        mappedCode = "da"; break;
                    case 1035:
                        mappedCode = "fi"; break;
                    case 1044:
                        mappedCode = "nb"; break;
                    case 1053:
                        mappedCode = "sv"; break;
                    case 1042:
                        mappedCode = "ko"; break;
                    case 1049:
                        mappedCode = "ru"; break;
                    case 1045:
                        mappedCode = "pl"; break;
                    case 1055:
                        mappedCode = "tr"; break;
                    case 1058:
                        mappedCode = "uk"; break;
                    case 1025:
                        mappedCode = "ar"; break;
                    case 1050:
                        mappedCode = "hr"; break;
                    case 1029:
                        mappedCode = "cs"; break;
                    case 1032:
                        mappedCode = "el"; break;
                    case 1037:
                        mappedCode = "he"; break;
                    case 1048:
                        mappedCode = "ro"; break;
                    case 1051:
                        mappedCode = "sk"; break;
                    case 1054:
                        mappedCode = "th"; break;
                    case 1057:
                        mappedCode = "id"; break;
                    case 1027:
                        mappedCode = "ca"; break;
                    case 1038:
                        mappedCode = "hu"; break;
                    case 1066:
                        mappedCode = "vi"; break;
                    default: isLangCodeMapped = false; break;
                }
            }
            
            // Fallback example: with langCode 0 and thread culture en-US the result is "en", and
            // with ja-JP it is "ja". Unlike displayLanguage in MakeCountrySelectList, ja-JP is
            // shortened here, and other cultures are returned as GetImplementedCulture gives them.
            if (!isLangCodeMapped)
            {
                mappedCode = Thread.CurrentThread.CurrentCulture.Name;
                mappedCode = CultureHelper.GetImplementedCulture(mappedCode);
                if (mappedCode.Equals("en-US")) mappedCode = "en";
                if (mappedCode.Equals("ja-JP")) mappedCode = "ja";
            }

            return mappedCode;
        }

        /// <summary>
        /// Builds ten options from the first ten format strings, valued "1" to "10". formatType is
        /// one-based, so 3 preselects addressFormatList[2]. The array needs at least ten entries or
        /// the loop throws IndexOutOfRangeException, and entries past the tenth are ignored.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeFormatSelectList(string[] addressFormatList, int formatType)
        {
            List<SelectListItem> list = new List<SelectListItem>();

            for (int i = 0; i < 10; i++)
            {
                list.Add(new SelectListItem
                {
                    Selected = ((i + 1).Equals(formatType) ? true : false),
                    Text = addressFormatList[i],
                    Value = Convert.ToString(i + 1)
                });
            }

            return list;
        }

        /// <summary>
        /// Lists AD servers by host name, posting each server's Guid as a string, with no server
        /// preselected. A null sequence yields an empty list instead of throwing.
        /// </summary>
        public static IEnumerable<SelectListItem> MakeADServerSelectList(IEnumerable<WCADServerInfo> ADServerInfoList)
        {
            IEnumerable<SelectListItem> list = new List<SelectListItem>();
            if (ADServerInfoList == null)
            {
                return list;
            }

            // ToList enumerates the source once here, so later changes to that sequence do not
            // alter the returned items.
            list = ADServerInfoList.Select(c => new SelectListItem { Text = c.Host, Value = c.Guid.ToString() }).ToList();

            return list;
        }
    }
}
