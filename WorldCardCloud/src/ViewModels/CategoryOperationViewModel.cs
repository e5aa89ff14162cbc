/*
 * Carries a category's identifiers, integer operation mode, name, favourite flag, row version and
 * MD5 value, and CategoryEditSession keeps one in the session as JSON. Name is required, and the
 * regex limits it to 1 to 255 characters, none of them from the listed set, with no leading or
 * trailing whitespace; spaces inside the name are allowed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using WCResources;
using System.Resources;

namespace WorldCardCloud.ViewModels
{
    public class CategoryOperationViewModel
    {
        public Guid Guid { get; set; }
        public Guid ParentGuid { get; set; }

        public int OpMode { get; set; }

        // special character<“\”, “/”, “:：“, “*”, “<“, “>”, “|”, “?”, “？”, “"”>.
        [RegularExpression(@"(^[^\\\/:：*<>|?？""\s][^\\\/:：*<>|?？""]{0,253}[^\\\/:：*<>|?？""\s]$)|(^[^\\\/:：*<>|?？""\s]{1,255}$)",
            ErrorMessageResourceType = typeof(Resource),
            ErrorMessageResourceName = "IDS_Error_ContainInvalidCharacter")]
        [Required(ErrorMessageResourceType = typeof(Resource),
            ErrorMessageResourceName = "IDS_Error_RequireFillField") ]
        public string Name { get; set; }

        public bool IsIncludeFavorite { get; set; }

        public string RowVersion { get; set; }

        public string MD5 { get; set; }

        public CategoryOperationViewModel()
        {
        }
    }
}
