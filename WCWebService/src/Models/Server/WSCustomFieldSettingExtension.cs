/*
 * Copies a database custom field setting into its web-service model and translates the stored
 * integer keyword language into WSRecogLangType. Only Auto and CJK are accepted: the integer is
 * cast to WCCustomFieldRecogLangType, and any value that is not in _langTypeMap throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using WCDatabase;
using WCWebService.Models.Base;
using WCWebService.Models;
using WCDatabase.Models;
using WCDatabase.Common;
namespace WCWebService.Models.Server
{
    internal static class WSCustomFieldSettingExtension
    {
        private static readonly Dictionary<WCCustomFieldRecogLangType, WSRecogLangType> _langTypeMap = new Dictionary<WCCustomFieldRecogLangType, WSRecogLangType>
        {
            { WCCustomFieldRecogLangType.Auto, WSRecogLangType.Auto },
            { WCCustomFieldRecogLangType.CJK, WSRecogLangType.CJK },
        };

        private static WSRecogLangType ToRecongLangType(int langType)
        {
            // The cast does not check that the integer names an enum member, so an undefined value
            // gets this far and is rejected by the map lookup below.
            var iNum = (WCCustomFieldRecogLangType)langType;
            if (_langTypeMap.ContainsKey(iNum))
            {
                return _langTypeMap[iNum];
            }
            throw new ArgumentException("un-defined RecogLangType.");
        }

        internal static void FillWith(this WSCustomFieldSetting dest, WCDatabase.Models.WCCCustomFieldSetting src)
        {
            dest.Guid = new WSGuid(src.Guid);
            dest.FieldName = src.FieldName;
            dest.IsRecongnized = src.IsRecog;
            dest.KeywordRecog = src.KeywordRecog;
            // The language is converted last, so an unsupported value throws only after the other
            // fields have already been copied onto dest.
            dest.KeywordLang = ToRecongLangType(src.KeywordLang);
        }
    }
}
