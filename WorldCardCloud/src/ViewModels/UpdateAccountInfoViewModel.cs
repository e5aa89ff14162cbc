/*
 * Form model for changing an account's password and e-mail, validated by data annotations during
 * model binding. AccountPW and AccountPWConfirm carry identical rules, and nothing in this class
 * compares the two.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using WorldCardCloud.Custom;

namespace WorldCardCloud.ViewModels
{
    public class UpdateAccountInfoViewModel
    {
        public Guid AccountGuid { get; set; }

        [Display(Name = "IDS_Settings_Chk_ResetAccountPassword", ResourceType = typeof(WCResources.Resource))]
        public bool IsResetPassword { get; set; }

        /// <summary>
        /// No Required or format rule applies, so an empty value passes validation.
        /// </summary>
        [DataType(DataType.Password)]
        public string AccountPWCurrent { get; set; }

        /// <summary>
        /// StringLength allows 6 to 32 characters, which is tighter than the pattern's 0 to 100
        /// bound. The pattern admits letters, digits, underscore, hyphen and backslash. For
        /// example, "ab_12" fails on length and "abc_12" passes. An empty value fails only
        /// Required, because the other two rules accept null.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName="IDS_Error_RequireFillField")]
        [DataType(DataType.Password)]
        [StringLength(32, MinimumLength = 6, ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Password")]
        [RegularExpressionAttribute(pattern: "^[a-zA-Z0-9\\\\_\\\\-]{0,100}$", ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        public string AccountPW { get; set; }

        [Required(ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [DataType(DataType.Password)]
        [StringLength(32, MinimumLength = 6, ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName = "IDS_Error_InvalidStringLength_Password")]
        [RegularExpressionAttribute(pattern: "^[a-zA-Z0-9\\\\_\\\\-]{0,100}$", ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        public string AccountPWConfirm { get; set; }

        [RegularExpressionAttribute(pattern: "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*", ErrorMessageResourceType = typeof(WCResources.Resource), ErrorMessageResourceName = "IDS_Error_InvalidEmailFormat")]
        public string AccountEMail { get; set; }
    }
}
