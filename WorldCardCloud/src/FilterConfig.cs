/*
 * Registers HandleErrorAttribute as a global MVC filter and holds the fixed name and value of one
 * cookie.
 */
using System.Web;
using System.Web.Mvc;

namespace WorldCardCloud
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }

    internal static class WCCCookie
    {
        public const string TOC_Key = "__toc";
        public const string TOC_Value = "1";
    }
}
