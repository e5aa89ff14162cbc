/*
 * Two string-only models for system log filtering. One holds the values shown on the page along
 * with the log keep duration. The other holds the posted query and adds separate bd, ed and
 * sysLogDateType fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using WorldCardCloud.Custom;

namespace WorldCardCloud.ViewModels
{
    public class SystemLogViewModel
    {
        /// <summary>
        /// Kept as a string rather than the LogKeepDuration enum, so any text binds without a range
        /// check.
        /// </summary>
        public string LogKeepDuration { get; set; }

        [Display(Name = "IDS_Common_Account", ResourceType = typeof(WCResources.Resource))]
        public string AccountName { get; set; }
        public string DateType { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string ActionType { get; set; }
    }
    public class SystemLogQueryModel
    {
        public string AccountName { get; set; }
        public string ActionType { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string bd { get; set; }
        public string ed { get; set; }
        public string DateType { get; set; }
        public string sysLogDateType { get; set; }
    }
}
