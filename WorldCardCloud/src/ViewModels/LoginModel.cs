/*
 * Carries the sign-in form fields. User name and password are required and fail with the message
 * "*", and their display names come from resource keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using WCResources;

namespace WorldCardCloud.ViewModels
{
    public class LoginModel
    {
        [Required(ErrorMessage = "*")]
        [Display(Name = "IDS_Common_UserName", ResourceType=typeof(Resource))]
        public string UserName { get; set; }

        [Display(Name = "IDS_Common_Password", ResourceType = typeof(Resource))]
        [Required(ErrorMessage = "*")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Nullable, so it binds as null when the form posts no value for it.
        /// </summary>
        public Guid? ADServerGuid { get; set; }

        public bool IsADAccount { get; set; }

        [Display(Name = "Remember me?")]
        public bool RememberMe { get; set; }
    }
}
