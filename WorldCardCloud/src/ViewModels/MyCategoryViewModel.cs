/*
 * Reserved keys for the all and unfiled pseudo-categories, and the form model for a user's own
 * category.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;
using WCResources;
namespace WorldCardCloud.ViewModels
{
    public class SpecialCategory
    {
        public static readonly string All = "__all";
        public static readonly string Unfiled = "__unfiled";
    }

    public class MyCategoryViewModel
    {
        public string Guid { get; set; }
        public string AccountGuid { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only names; MaxLength caps them at 100
        /// characters.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = "IDS_Error_RequireFillField")]
        [MaxLength(100)]
        public string Name { get; set; }
        public string RowVersion { get; set; }
    }
}
