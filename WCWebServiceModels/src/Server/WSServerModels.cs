/*
 * Result and request shapes for server-level queries: when cached sets last changed, global timing
 * settings, custom field settings, server registration and version limits. Every result derives
 * from WSResult. WSRegister is the only type here that checks its own input.
 */
namespace WCWebService.Models.Server
{
    using WCWebService.Models.Base;

    /// <summary>
    /// Last change times of what clients cache: permissions, public categories and custom fields.
    /// </summary>
    public class WSModifiedTimeResult : WSResult
    {
        public WSDateTime Permission { get; set; }

        public WSDateTime PublicCategory { get; set; }

        public WSDateTime CustomField { get; set; }
    }

    public class WSGlobalSettingResult : WSResult
    {
        public int AllowedOfflineModeHours { get; set; }

        public int UploadTimeInterval { get; set; }
    }

    public enum WSRecogLangType
    {
        Auto = 0,
        CJK = 1,
    }

    public class WSCustomFieldSetting
    {
        public WSGuid Guid { get; set; }

        public string FieldName { get; set; }

        /// <summary>
        /// Whether keyword recognition is enabled for this field. KeywordRecog holds the keyword
        /// and KeywordLang its language, which defaults to Auto (0) when unset.
        /// </summary>
        public bool IsRecongnized { get; set; }

        public string KeywordRecog { get; set; }

        public WSRecogLangType KeywordLang { get; set; }
    }

    public class WSCustomFieldSettingResult : WSResult
    {
        public WSCustomFieldSetting[] CustomFields { get; set; }
    }

    /// <summary>
    /// An encoded server registration and its encoded check code.
    /// </summary>
    public class WSRegister : IWSParameterCheck
    {
        public string Info { get; set; }

        public string CheckCode { get; set; }

        public bool IsValidInputParameter()
        {
            // This uses IsNullOrEmpty, unlike the file token checks, so a whitespace-only Info or
            // CheckCode still passes. Both must be present together.
            return !string.IsNullOrEmpty(Info) && !string.IsNullOrEmpty(CheckCode);
        }
    }

    public class WSRegisterResult : WSResult
    {
        public WSRegister RegInfo { get; set; }
    }

    public class WSVersionResult : WSResult
    {
        public string CurrentVersion { get; set; }

        public string AllowedMinVersion { get; set; }
    }
}
