using System.Web;

namespace WorldCardCloud.ViewModels
{
    //共用的recycle bin view model
    public class RecycleBinViewModel
    {
        /// <summary>
        /// All inputs arrive as raw strings, and the controller has to parse them.
        /// </summary>
        public string CleanBeforeMonths { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// Two date-type fields exist because index requests and search requests post different
        /// names.
        /// </summary>
        public string recycleBinDateType { get; set; } //request by index
        public string DateType { get; set; } //request by search
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string bd { get; set; }
        public string ed { get; set; }
    }
}
