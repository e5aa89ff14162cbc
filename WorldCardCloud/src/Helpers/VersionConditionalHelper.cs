using System.Web;
using System.Web.Mvc;

namespace WorldCardCloud.Helpers
{
    /// <summary>
    /// Reports the edition code to views.
    /// </summary>
    public static class VersionConditionalHelper
    {
        /// <summary>
        /// To distinguish what kind of version is installed.
        /// </summary>
        /// <param name="helper">helper</param>
        public static string VersionCondition(this HtmlHelper helper)
        {
            // Always returns the same edition code.
            return "WCE";
        }
    }
}
