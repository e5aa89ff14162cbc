/*
 * Form model holding the LDAP connection settings, the credentials and the import options for
 * bringing directory accounts in. The three import options take their localized labels from the
 * resource class.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WorldCardCloud.ViewModels
{
    public class ImportADAccountViewModel
    {
        public String ADHost { get; set; }

        public String LoginID { get; set; }

        /// <summary>
        /// DataType.Password only marks the field for password-style rendering and adds no
        /// validation.
        /// </summary>
        [DataType(DataType.Password)]
        public String LoginPW { get; set; }

        public int LDAP_Port { get; set; }

        public string LDAP_BaseDN { get; set; }

        [Display(Name = "IDS_Settings_Chk_AutoCreateRootCategoryForAD", ResourceType = typeof(WCResources.Resource))]
        public bool IsAutoCreateRootCategory { get; set; }

        [Display(Name = "IDS_Settings_Chk_AutoCreateGroupForAD", ResourceType = typeof(WCResources.Resource))]
        public bool IsAutoBuildGroup { get; set; }

        [Display(Name = "IDS_Settings_Chk_IgnoreSomeAccoutWhenImportAD", ResourceType = typeof(WCResources.Resource))]
        public bool IsIgnoreSpecialAccount { get; set; }

        /// <summary>
        /// Free text with no attributes, so this class does not check its format.
        /// </summary>
        public String IgnoredAccounts { get; set; }
    }
}
