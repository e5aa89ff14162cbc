/*
 * Form models for the settings pages: public category add and edit, custom fields, permissions,
 * groups and accounts. Their rules run through DataAnnotations model validation, and every message
 * comes from the Resource class by key. Required is what rejects blank input, since
 * RegularExpression and StringLength both accept a null or empty value. Each regular expression
 * must match the whole value, and where a pattern and a StringLength disagree on length, the
 * tighter bound decides.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;
using WCResources;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCUtilSDK.Helpers;


namespace WorldCardCloud.ViewModels
{
    public class EditPubCategoryViewModel
    {
        public string CategoryGuidString { get; set; }
        /// <summary>
        /// Both alternatives forbid backslash, slash, ASCII and full-width colon and question mark,
        /// asterisk, angle brackets, pipe and double quote. The first allows inner whitespace but
        /// not at either end, so "a b" passes and " ab" fails; it needs at least two characters, so
        /// the second alternative covers names such as "A". StringLength then caps the name at 255.
        /// </summary>
        [RegularExpression(
        //ignore start and end blank
        @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,500}[^\\\/:：*<>|?？""\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,500}$)",
        ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [StringLength(255, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        public string CategoryName { get; set; }
    }
    /// <summary>
    /// Same name rules as EditPubCategoryViewModel, with Required listed first, which does not
    /// change the outcome.
    /// </summary>
    public class AddPubCategoryViewModel
    {
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [RegularExpression(
            //ignore start and end blank
        @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,500}[^\\\/:：*<>|?？""\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,500}$)",
        ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [StringLength(255, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        public string CategoryName { get; set; }

        /// <summary>
        /// Parent category guid kept as a string; no format check is applied to it here.
        /// </summary>
        public string ParentCategoryGuidString { get; set; }
    }

    /// <summary>
    /// Same two custom-field properties as CustomFieldViewModel but with no validation attributes.
    /// </summary>
    public class TestViewModel
    {
        public string CustomFieldName { get; set; }
        public bool CustomFieldIsRecog { get; set; }
    }
    public class CustomFieldViewModel
    {
        /// <summary>
        /// The only validated property here; a whitespace-only name fails Required.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        public string CustomFieldName { get; set; }
        [Display(Name = "IDS_Settings_Chk_AutoRecognizeCustomField", ResourceType = typeof(Resource))]
        public bool CustomFieldIsRecog { get; set; }
        /// <summary>
        /// Recognition string, language and guid string bind as plain values without validation.
        /// </summary>
        public string CustomFieldRecogString { get; set; }
        public int CustomFieldRecogLang { get; set; }
        public string CustomFieldGuidString { get; set; }
    }
    /// <summary>
    /// Permission form: the guids arrive as strings and are not validated here, and each boolean
    /// binds to a checkbox whose label text comes from Resource.
    /// </summary>
    public class PermissionViewModel
    {
        public DynaTreeNodeType NodeGuidType { get; set; }
        public string ANGGuidString { get; set; }
        public string CategoryGuidString { get; set; }
        [Display(Name = "IDS_Settings_Permission_HasPermission", ResourceType = typeof(Resource))]
        public bool bSetPermValue { get; set; }
        [Display(Name = "IDS_Settings_Permission_HasCardRead", ResourceType = typeof(Resource))]
        public bool HasCardReadPerm { get; set; }
        [Display(Name = "IDS_Settings_Permission_HasCardReadWrite", ResourceType = typeof(Resource))]
        public bool HasCardWritePerm { get; set; }
        [Display(Name = "IDS_Settings_Permission_HasCategoryManage", ResourceType = typeof(Resource))]
        public bool HasCateManagePerm { get; set; }
        [Display(Name = "IDS_Settings_Chk_ApplyPermToSubCategories", ResourceType = typeof(Resource))]
        public bool bApplyToSubCategories { get; set; }
    }

    public class AddGroupViewModel
    {
        /// <summary>
        /// As with category names, a group name may not start or end with whitespace, and the
        /// character classes exclude path-like characters such as slash, colon and question mark; a
        /// one-character name matches the second alternative.
        /// </summary>
        [RegularExpression(
            //ignore start and end blank
        @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,500}[^\\\/:：*<>|?？\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,500}$)",
        ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [StringLength(255, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        public string GroupName { get; set; }
        /// <summary>
        /// The description is optional, since StringLength accepts null, and limited to 4096
        /// characters.
        /// </summary>
        [StringLength(4096, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        public string GroupDescription { get; set; }
    }
    /// <summary>
    /// Edit form for the group named by GroupGuid, with the same name and description rules as
    /// AddGroupViewModel.
    /// </summary>
    public class EditGroupViewModel
    {
        public Guid GroupGuid { get; set; }
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [RegularExpression(
            //ignore start and end blank
        @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,500}[^\\\/:：*<>|?？\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,500}$)",
        ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [StringLength(255, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        public string GroupName { get; set; }
        [StringLength(4096, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        public string GroupDescription { get; set; }
    }

    public class AddAccountViewModel
    {
        /// <summary>
        /// StringLength allows 1 to 100 characters and the pattern allows only ASCII letters,
        /// digits, underscore, hyphen and dot, so the pattern's 199 limit never decides;
        /// "user.name-1" passes and "user name" fails on the space.
        /// </summary>
        [StringLength(100, MinimumLength = 1, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Account")]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        // 修改規格：不接受帳號登錄任何特殊字元。
        [RegularExpression(@"^[a-zA-Z0-9_\-\.]{0,199}$",
                ErrorMessageResourceType = typeof(Resource),
                ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        public string AccountName { get; set; }
        [RegularExpression(@"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
                ErrorMessageResourceType = typeof(Resource),
                ErrorMessageResourceName = "IDS_Error_InvalidEmailFormat")]
        public string AccountEMail { get; set; }
        [StringLength(4096, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        public string AccountDescription { get; set; }
        /// <summary>
        /// Effective rule is 6 to 32 characters drawn from ASCII letters, digits, underscore,
        /// hyphen and backslash; StringLength overrides the pattern's 100 limit, so "abc12" fails
        /// on length and "abc_123" passes.
        /// </summary>
        [DataType(DataType.Password)]
        // 修改規格：密碼支援英數字大小寫、AZ萬用鍵、底線及橫線，長度 6~32 字。
        [RegularExpression(@"^[a-zA-Z0-9\\_\\-]{0,100}$",
                ErrorMessageResourceType = typeof(Resource),
                ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [StringLength(32, MinimumLength = 6, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Password")]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        public string AccountPW { get; set; }
        /// <summary>
        /// Carries the same attributes as AccountPW; nothing in this class compares the two values.
        /// </summary>
        [StringLength(32, MinimumLength = 6, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Password")]
        [DataType(DataType.Password)]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [RegularExpression(@"^[a-zA-Z0-9\\_\\-]{0,100}$",
                ErrorMessageResourceType = typeof(Resource),
                ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        public string AccountPWConfirm { get; set; }

        [Display(Name = "IDS_Settings_Chk_EnableMyFavoriteRegion", ResourceType = typeof(Resource))]
        public bool IsMyFavoriteEnabled { get; set; }
        [Display(Name = "IDS_Settings_Chk_SetPasswordWhenNextLogin", ResourceType = typeof(Resource))]
        public bool IsForceUpdateEnabled { get; set; }
        [Display(Name = "IDS_Settings_Chk_EnableExportContacts", ResourceType = typeof(Resource))]
        public bool IsExportContactsEnabled { get; set; }
        [Display(Name = "IDS_Settings_Chk_DisableAccount", ResourceType = typeof(Resource))]
        public bool IsAccountDisabled { get; set; }
        /// <summary>
        /// Group guid, root category guid and root category path arrive as strings without
        /// validation.
        /// </summary>
        public string GroupGuidString { get; set; }
        public string RootCateGuidString { get; set; }
        public string RootCatePathString { get; set; }
    }

    /// <summary>
    /// Edit form for an account; AccountName and ADServerHost bind without validation. The password
    /// pair is Required with the same 6-to-32 rule as the add form, so model validation fails when
    /// it is left empty, whatever IsResetPassword holds.
    /// </summary>
    public class EditAccountViewModel
    {
        /// <summary>
        /// Same optional email rule as on the add form.
        /// </summary>
        [RegularExpression(@"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
                ErrorMessageResourceType = typeof(Resource),
                ErrorMessageResourceName = "IDS_Error_InvalidEmailFormat")]
        public string AccountEMail { get; set; }
        [StringLength(4096, MinimumLength = 0, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength")]
        public string AccountDescription { get; set; }
        [Display(Name = "IDS_Settings_Chk_ResetAccountPassword", ResourceType = typeof(Resource))]
        public bool IsResetPassword { get; set; }
        [StringLength(32, MinimumLength = 6, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Password")]
        [DataType(DataType.Password)]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [RegularExpression(@"^[a-zA-Z0-9\\_\\-]{0,100}$",
        ErrorMessageResourceType = typeof(Resource),
        ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        public string AccountPW { get; set; }
        [RegularExpression(@"^[a-zA-Z0-9\\_\\-]{0,100}$",
                ErrorMessageResourceType = typeof(Resource),
                ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [DataType(DataType.Password)]
        [StringLength(32, MinimumLength = 6, ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Password")]
        public string AccountPWConfirm { get; set; }
        public string GroupGuidString { get; set; }
        public Guid AccountGuid { get; set; }

        public string RootCateGuidString { get; set; }
        public string RootCatePathString { get; set; }
        public bool IsClearOriRootCatePerm { get; set; }

        [Display(Name = "IDS_Settings_Chk_EnableMyFavoriteRegion", ResourceType = typeof(Resource))]
        public bool IsMyFavoriteEnabled { get; set; }
        [Display(Name = "IDS_Settings_Chk_SetPasswordWhenNextLogin", ResourceType = typeof(Resource))]
        public bool IsForceUpdateEnabled { get; set; }
        [Display(Name = "IDS_Settings_Chk_EnableExportContacts", ResourceType = typeof(Resource))]
        public bool IsExportContactsEnabled { get; set; }
        [Display(Name = "IDS_Settings_Chk_DisableAccount", ResourceType = typeof(Resource))]
        public bool IsAccountDisabled { get; set; }
        public string AccountName { get; set; }
        public string ADServerHost { get; set; }
    }
}
